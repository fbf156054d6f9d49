using UnityEngine;
namespace ZaltaTia.Seasons {
/// <summary>
/// Checkpoint opened by the final fall in the hub nightmare pit
/// </summary>
public abstract class HubNightmarePitCheckpoint : BaseMonoBehaviour, IEventListener<TriggerData>{
public static HubNightmarePitCheckpoint lastCheckpoint{
get; private set;
}
public bool faceRight{
get; private set;
}

protected override void OnDisable() {
base.OnDisable();

// Clearing this keeps the pit from teleporting the player to a disabled checkpoint.
if(lastCheckpoint == this) lastCheckpoint = null;
}
#region Event Listener
public void onEvent(TriggerData _event){
if(_event.state != TriggerData.State.Enter) return;
lastCheckpoint = this;
// The player's facing is captured at trigger time and restored after the teleport.
faceRight = Manager.main.player.isFacingRight;
}
#endregion
}
}
