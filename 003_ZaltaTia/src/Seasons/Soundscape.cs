/*
 * Drives when a soundscape's SoundscapePlayer plays or stops, from the camera volume each frame,
 * from fade triggers and from cutscene calls. Update reads the shape emitter attenuation and the
 * flags to decide whether to play or stop. play and stop keep the playing flag in step with the
 * player and notify subclasses through onPlayingChanged. A persistent archive records a play-once
 * soundscape as already heard, so on later loads Start disables it. It registers with the audio
 * manager while enabled and stops instantly when disabled.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
namespace ZaltaTia.Seasons {
public abstract class Soundscape : BaseMonoBehaviour, IArchiveClient {
private class Archive : PersistentArchive<bool> {}
private readonly Archive archive = new Archive();
BaseArchive IArchiveClient.archive{ get{ return archive; }}

[Asset]
public FeedbackController feedbackController;
[Tooltip("If true, FeedbackController will play only one instance per soundscape sharing the same controller. If false, one specific instance will be created for this soundscape")]
public bool shareFeedbackWithOtherSoundscape = true;
public FeedbackShapeEmitter shapeEmitter;
[Tooltip("if set to true, the soundscape will trigger play every random time. This requires the audionodes to be set to Start, not Loop")]
public bool useRandomSilence;
[Serializable]
public class RandomSilence {
public float[] silenceTimes;
private float nextTimeAllowPlay;
public bool canPlay(float _time){
return nextTimeAllowPlay <= _time;
}
public void generateNextSilenceTime(){
// With probability silenceChance, the next play is held back from now by an element of
// silenceTimes; otherwise the time is reset to 0, so play is allowed at once. For example, at
// Time.time 10 with silenceTimes {5} and a chance of 1, canPlay stays false until 15.
var willGenerateSilence = Random.value <= silenceChance;
nextTimeAllowPlay =
willGenerateSilence
?
Time.time + (silenceTimes.isNullOrEmpty() ? 0 : silenceTimes.element())
:
0;
}
[Range(0f,1f)] public float silenceChance = 1f;
}
[DependsOn("useRandomSilence")] public RandomSilence randomSilence;
[Tooltip("If true, this soundscape will play a single time in the entire game.")]
public bool playOnce;
[Tooltip("If true, this soundscape will trigger play when the matching season is being changed")]
public bool playOnSeasonChange;
[DependsOn("playOnSeasonChange")] public SeasonMask playOnSeasonChangeMask;
[Tooltip("The soundscape will stop playing feedback if the attenuation is nul")]
public bool autoStopOnZeroVolume;
[Tooltip("If true, the soundscape will not play on volume but wait a cutscene event, or a trigger event")]
public bool avoidPlayOnVolume;
[Tooltip("Useful when using streaming pages. The feedback is initiated by a trigger in a previous soundscape in an other page and should only play if it was triggered")]
public bool autoPlayOnlyIfFeedbackAlreadyPlaying;
public enum RegionTransitionAutoStop{
Off,
TriggerStopWhenFoxEnter,
FadeWithBlack
}
[Tooltip("What to do when we enter a region transition between 2 regions before we unload that soundscape")]
public RegionTransitionAutoStop transitionAutoStop;
private bool playedOnce{ get; set; }
private void markAsPlayedOnce(){
playedOnce = true;
// Setting the archive persistent is what initState reads at Start to keep the soundscape disabled.
archive.persistent = true;
}
#region Implementation play / stop strategy
// trigger
public bool useFadeInTrigger{ get; set; }
public bool useFadeOutTrigger{ get; set; }
#endregion
protected bool playing;
private bool playingOnVolume;
#region Player
public SoundscapePlayer soundscapePlayer{ get; set; }
#endregion
/// <summary>
/// The return value reports whether the fade-in took: it is false when a player exists but is not
/// playing afterwards.
/// </summary>
internal bool onFadeInTriggerEnter(){
play();

// soundscape player failed to play the feedback first time
return soundscapePlayer == null || soundscapePlayer.isPlaying;
}
internal bool onFadeOutTriggerEnter(){

stop();

// soundscape player failed to stop the feedback first time most probably because it failed to attenuation feedback first time
return soundscapePlayer == null || !soundscapePlayer.isPlaying;
}
private void initState(){
if(archive.hasPersistent && archive.persistent){
markAsPlayedOnce();
setEnabled(false);
}
}
#region BaseMonoBehaviour
protected override void Start(){
base.Start();
initState();
}
protected override void OnEnable(){
base.OnEnable();
Manager.audio.register(this);
}
protected override void OnDisable(){
base.OnDisable();

stop(true);

Manager.audio.unregister(this);
}
#endregion


private void setEnabled(bool _value){
enabled = _value;
}
private void play(){
// Play does nothing while disabled; stop does nothing while disabled unless instant.
if(!enabled) return;
if(playing) return;
if(soundscapePlayer == null) return;
if(!feedbackController) return;
if(playOnce && playedOnce){
// A played-once soundscape stays enabled only while its player is still sounding, so it can still
// be stopped; otherwise it is disabled.
setEnabled(soundscapePlayer.isPlaying);
return;
}
soundscapePlayer.play();
// playing mirrors the player's actual state, so a failed play leaves it false and onPlayingChanged
// is not called.
playing = soundscapePlayer.isPlaying;
if(playing) onPlayingChanged();
}
private void stop(bool _instant = false){
// An instant stop still runs while disabled, which lets OnDisable cut the sound.
if(!enabled && !_instant) return;
if(!playing) return;
if(soundscapePlayer == null) return;
if(useRandomSilence){
// Each stop with random silence schedules the next allowed play time, which shouldPlayOnVolume
// then waits for.
randomSilence.generateNextSilenceTime();
}
playing = false;
soundscapePlayer.stop(_instant);
onPlayingChanged();
if(playOnce && playedOnce){
setEnabled(false);
}
}
protected virtual void onPlayingChanged(){}
#region Testing Soundscape Emission via Distance to Camera
protected override void Update(){
base.Update();
if(soundscapePlayer == null) return;
if(shouldPlayOnVolume){
playingOnVolume = true;
play();
}
if(shouldStopOnVolume){
playingOnVolume = false;
stop();
}
else if(shouldStopBeforeTriggerStop){
stop();
}
if(playOnce && !playedOnce && soundscapePlayer.isPlaying){
markAsPlayedOnce();
}
}

private bool shouldPlayOnVolume{
get{
// on volume feature disabled
if(avoidPlayOnVolume) return false;
// already playing on volume, it doesn't make sense to play again
if(playingOnVolume) return false;
// soundscape triggers will take in charge play time please
if(useFadeInTrigger) return false;

#region Special case for if "Auto play only if magical effect already playing"
if(autoPlayOnlyIfFeedbackAlreadyPlaying) return soundscapePlayer.isPlaying;
#endregion

// check controller is allowing silence time
if(useRandomSilence && !randomSilence.canPlay(Time.time)) return false;
//season mask
if(playOnSeasonChange && !Manager.seasons.isTransitioning && !playOnSeasonChangeMask.hasFlag(Manager.seasons.season)) return false;

var attenuation = shapeEmitter.evaluateAttenuationMultiplier();
var shouldTween = attenuation > 0;
return shouldTween;
}
}
private bool shouldStopBeforeTriggerStop{
get{
// already playing on volume : no need to call for a fade out
if(playingOnVolume) return false;
// already stopped by player
if(!soundscapePlayer.isPlaying) return true;
return false;
}
}
private bool shouldStopOnVolume{
get{
// not playing on volume : no need to call for a fade out
if(!playingOnVolume) return false;

// already stopped by player
if(!soundscapePlayer.isPlaying) return true;

// The tolerance of 0.000001 treats tiny leftover attenuation as silence.
return 
autoStopOnZeroVolume
&& shapeEmitter.evaluateAttenuationMultiplier().approx(0,0.000001f);
}
}
#endregion

internal void stopBackgroundMusicPlay(){
#region Center Sources
// Only soundscapes whose controller has background music are stopped by this call.
if(!feedbackController || !feedbackController.hasAnyBackgroundMusic) return;
#endregion

stop();
}
#region Cutscene
internal void CS_triggerSoundscapeWithController(){
play();
}
internal void CS_stopSoundscapeWithController(){
stop();
}
#endregion
}
}
