/*
 * Picks one sprite for a set of renderers during a cutscene, based on quest progress in the
 * current save. The first ProgressSprite whose evaluator matches, in array order, wins, and
 * defaultSprite is used when none match or outside play mode.
 */
using System;
using ZaltaTia;
using UnityEngine;
using Object = UnityEngine.Object;
namespace ZaltaTia.Seasons {
public abstract class CutsceneSpriteDependingProgressHelper : BaseMonoBehaviour {
[Serializable]
public struct ProgressSprite{
public QuestProgressEvaluator evaluator;
public bool invertEvaluator;
public Sprite sprite;

public bool match(){
var res = evaluator.matchesCurrentSaveStrict;
if(invertEvaluator) return !res;
return res;
}
}

public SpriteRenderer[] spriteRenderers;
public ProgressSprite[] progressSprites;
public Sprite defaultSprite;

#region Cutscene Recorders
public void CS_setupDependingProgress(){
if(!Application.isPlaying){
setSprite(defaultSprite);
return;
}

foreach(var progressSprite in progressSprites){
if(progressSprite.match()){
setSprite(progressSprite.sprite);
return;
}
}

setSprite(defaultSprite);
}
#endregion

private void setSprite(Sprite _sprite){
foreach(var r in spriteRenderers){
r.sprite = _sprite;
}
}
}
}
