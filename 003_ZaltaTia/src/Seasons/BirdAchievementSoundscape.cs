/*
 * Unlocks the Extra1 achievement once the soundscape has kept playing for unlockTime seconds;
 * stopping or disabling it cancels the pending timer.
 */
using UnityEngine;
namespace ZaltaTia.Seasons {
public abstract class BirdAchievementSoundscape : Soundscape {
public float unlockTime = 60;
protected override void onPlayingChanged(){
base.onPlayingChanged();
if(playing){
Invoke("validateAchievement",unlockTime);
}
else{
CancelInvoke("validateAchievement");
}
}
protected override void OnDisable(){
base.OnDisable();
CancelInvoke("validateAchievement");
}
[UsedImplicitly]
private void validateAchievement(){
Manager.platform.validateAchievement(AchievementId.Extra1);
}
}
}
