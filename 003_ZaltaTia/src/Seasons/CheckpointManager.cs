/*
 * Keeps a static registry of Checkpoint components and the last validated checkpoint, stored as
 * its id, region, page and facing. Checkpoints register and unregister themselves, and lookups
 * search the registry either by id and region or by distance within a region. initFromSave resets
 * everything and then restores the saved checkpoint. Because clear empties the registry,
 * checkpoints registered before initFromSave are dropped and must register again.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
namespace ZaltaTia.Seasons {
internal static class CheckpointManager {
public static CheckpointInfo lastCheckpoint{ get{ return m_lastCheckpoint; }}
/// <summary>
/// An id of -1 marks that no checkpoint has been validated, and initFromSave only restores a saved
/// checkpoint whose id is not -1.
/// </summary>
private static CheckpointInfo m_lastCheckpoint = new CheckpointInfo{ id = -1 };

private static readonly List<Checkpoint> checkpoints = new List<Checkpoint>();
public static void register(Checkpoint _checkpoint){
checkpoints.addOnce(_checkpoint);
}
public static void unregister(Checkpoint _checkpoint){
checkpoints.Remove(_checkpoint);
}
public static Checkpoint getLastCheckpoint(){
return getCheckpoint(lastCheckpoint.id,lastCheckpoint.region);
}
public static Checkpoint getCheckpoint(int _id,RegionId _region){
foreach(var checkpoint in checkpoints){
// Returns the first registered checkpoint that matches both id and region. Entries whose page is
// missing are skipped, and null comes back when none match.
if(checkpoint.id != _id) continue;
if(!checkpoint.page) continue;
if(checkpoint.page.region.id != _region) continue;

return checkpoint;
}
return null;
}
public static Checkpoint getNearestCheckpoint(Vector2 _position,RegionId _region){
float cur;
var bestDist = float.MaxValue;
Checkpoint best = null;
foreach(var checkpoint in checkpoints){
if(!checkpoint.page) continue;
if(checkpoint.page.region.id != _region) continue;

// Squared distances keep the same order as real distances without a square root. The strict
// comparison below keeps the earlier registered checkpoint on a tie.
cur = (checkpoint.transform.position2d() - _position).SqrMagnitude();
if(cur >= bestDist) continue;

best = checkpoint;
bestDist = cur;
}
return best;
}
public static bool lockValidation{ get; set; }
public static void validateCheckpoint(int _id,RegionId _region,int _pageId,bool _facingRight){
// While locked, new checkpoints are ignored and the last one stays; clear unlocks it.
if(lockValidation) return;

m_lastCheckpoint.id = _id;
m_lastCheckpoint.region = _region;
m_lastCheckpoint.page = _pageId;
m_lastCheckpoint.facingRight = _facingRight;
}
private static void clear(){
lockValidation = false;
checkpoints.Clear();
m_lastCheckpoint.id = -1;
m_lastCheckpoint.page = -1;
m_lastCheckpoint.region = RegionId.E3;
m_lastCheckpoint.facingRight = true;
}
public static void initFromSave(GameSave _save){
clear();

if(_save.checkpointId != -1){
validateCheckpoint(_save.checkpointId,_save.lastRegion,_save.lastPage,_save.checkpointFacingRight);
}
}
}
}
