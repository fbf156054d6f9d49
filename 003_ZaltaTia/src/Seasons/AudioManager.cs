/*
 * Drives the game's audio from one component that several systems call into. Each frame, Update
 * runs three things in order. First it advances every active AudioNodes handler, which reserves
 * pooled AudioSource slots and plays clips. Then it lets each slot release itself once its clip
 * has finished. Last it updates soundscape players and the mixer snapshot stack of the zones the
 * player microphone is inside. Node instances move through Start, Loop and Stop phases: per-type
 * counters in each handler hold later phases back until earlier ones end. Identical loops can
 * share one slot through a reference counter keyed by AudioNode. The slot pools are only created
 * by initInternal in play mode, and Update reads them unguarded.
 */
using System;
using System.Collections.Generic;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine;
using UnityEngine.Audio;
using Debug=UnityEngine.Debug;
using Object=UnityEngine.Object;

namespace ZaltaTia.Seasons {
public abstract class AudioManager : BaseManager, ISeasonTransitionStartListener {
#region mixer

/// <summary>
/// Mixer routing and snapshots set in the inspector. getMixer maps an AudioMixerType to its group
/// and returns null for any value not listed in the switch.
/// </summary>
[Serializable]
public class MixerData {
public AudioMixer audioMixer;
public AudioMixerGroup sfx;
public AudioMixerGroup soundscape;
public AudioMixerGroup ambient;
public AudioMixerGroup voice;
public AudioMixerGroup quartet;

public AudioMixerSnapshot defaultSnapshot;
public AudioMixerSnapshot pauseSnapshot;

public AudioMixerGroup getMixer(AudioMixerType _type) {
switch (_type){
case AudioMixerType.Sfx:return sfx;
case AudioMixerType.Soundscape:return soundscape;
case AudioMixerType.Ambient:return ambient;
case AudioMixerType.Voice:return voice;
case AudioMixerType.Quartet:return quartet;
default:return null;
}
}
}
/// <summary>
/// defaultSnapshot is the fallback whenever the zone stack is empty or a blend endpoint is null.
/// pauseSnapshot is used only by menu attenuation.
/// </summary>
public MixerData mixer;

/// <summary>
/// Both the size of the sample buffer and the divisor of the mean in GetRMS.
/// </summary>
int qSamples = 4096;
/// <summary>
/// Reused buffers for TransitionToSnapshots, so a blend allocates nothing: index 0 is the source
/// snapshot and index 1 the target.
/// </summary>
readonly AudioMixerSnapshot[] audioMixerBlendArray = new AudioMixerSnapshot[2];
readonly float[] audioMixerBlendWeightArray = new float[2];

/// <summary>
/// Zones the player is currently inside, in the order they were entered. The last entry's snapshot
/// is the active one. audioMixerSettings holds every registered zone whether or not it is entered.
/// </summary>
readonly List<AudioMixerSettingZone> stackAudioMixerSettings = new List<AudioMixerSettingZone>();
readonly List<AudioMixerSettingZone> audioMixerSettings = new List<AudioMixerSettingZone>();


float[] samples;

/// <summary>
/// Adds the RMS of channel 0 and channel 1, so a full-scale signal on both channels can reach 2.
/// With no source given, it measures the mixed AudioListener output.
/// </summary>
public float getOutputVolume(AudioSource _audioSource = null) {
return GetRMS(0, _audioSource) + GetRMS(1, _audioSource);
}
/// <summary>
/// Example: a summed RMS of 0.1 gives 20*log10(1) = 0 dB, and 0.01 gives -20 dB. Silence makes
/// Log10 return negative infinity, which the floor below turns into -160.
/// </summary>
public float getOutputVolumeInDB(AudioSource _audioSource = null) {
float dB = 20 * Mathf.Log10(getOutputVolume(_audioSource) / 0.1f); // HACK: the 0.1f is an important constant for my simulator values. it reduces the acutal max db value. i simply don't want a max level of higher then -10dB
if (dB < -160) dB = -160;
return dB;
}

/// <summary>
/// Allocates the buffer on first use, fills it with the latest output of the chosen channel and
/// returns the square root of the mean square. Example: every sample at 0.5 gives sqrt(0.25) = 0.5.
/// </summary>
float GetRMS(int _channel, AudioSource _audioSource = null) {
if (samples == null) {
samples = new float[qSamples];
}
if (_audioSource == null) {
AudioListener.GetOutputData(samples, _channel);
}
else {
_audioSource.GetOutputData(samples, _channel);
}
float sum = 0;
for (int i = 0; i < qSamples; i++) {
sum += samples[i] * samples[i]; // sum squared samples
}
return Mathf.Sqrt(sum / qSamples);
}

/// <summary>
/// No duplicate check: a zone registered twice is visited twice by updateAudioMixerSettingZone.
/// </summary>
public void register(AudioMixerSettingZone _zone) {
audioMixerSettings.Add(_zone);
}

/// <summary>
/// List.Remove drops one occurrence. If the zone was in the stack, removeStack also blends back
/// when it was the active top.
/// </summary>
public void unregister(AudioMixerSettingZone _zone) {
audioMixerSettings.Remove(_zone);
if (stackAudioMixerSettings.Contains(_zone)) removeStack(_zone);
}

/// <summary>
/// True while menu attenuation is on. It stops zone updates from blending away from the pause
/// snapshot.
/// </summary>
bool lockAudioMixerBlending;
/// <summary>
/// A second activation is ignored. Deactivation has no guard: it blends from the pause snapshot
/// back to whatever the stack top is at that moment, and blendSpawnshot skips the blend if the two
/// are equal.
/// </summary>
public void setMenuAttenuation(bool _active, float _transitionDuration) {
if (_active && lockAudioMixerBlending) return;

lockAudioMixerBlending = _active;

if (_active) {
blendSpawnshot(stackAudioMixerSettingsTop, mixer.pauseSnapshot, _transitionDuration);
}
else {
blendSpawnshot(mixer.pauseSnapshot, stackAudioMixerSettingsTop, _transitionDuration);
}
}

/// <summary>
/// Compares each zone's stack membership with whether it contains the player microphone's position.
/// Only a change triggers enter or remove, so a zone the player stays in is not blended again each
/// frame. Unbounded zones always count as entered.
/// </summary>
void updateAudioMixerSettingZone() {
if (lockAudioMixerBlending) return;

var microphone = getMicrophone(AudioMicrophone.Type.Player);
Vector3 playerPosition = microphone.getPosition();

foreach (var zone in audioMixerSettings) {
bool isZoneInStack = stackAudioMixerSettings.Contains(zone);
bool isPlayerInsideZone = zone.unbounds || zone.rectTransform.contains(playerPosition);

if (isZoneInStack != isPlayerInsideZone) {
if(isPlayerInsideZone) enterStack(zone); else removeStack(zone);
}
}
}

/// <summary>
/// The top is read before the add, so the blend runs from the previously active snapshot to the new
/// zone's one.
/// </summary>
void enterStack(AudioMixerSettingZone _zone) {
var previousSnapshot = stackAudioMixerSettingsTop;
stackAudioMixerSettings.Add(_zone);

blendSpawnshot(previousSnapshot, _zone.snapshot);
}

/// <summary>
/// Blends only when the removed zone was the top, because removing an inner zone leaves the active
/// snapshot unchanged. Example: with stack [A,B,C], removing B causes no blend, while removing C
/// blends C to B. The zone must be in the stack, since IndexOf would return -1 otherwise. Both
/// callers check this first.
/// </summary>
void removeStack(AudioMixerSettingZone _zone) {
int index = stackAudioMixerSettings.IndexOf(_zone);
bool wasAtTop = index == stackAudioMixerSettings.Count -1;

stackAudioMixerSettings.RemoveAt(index);
if (wasAtTop) blendSpawnshot(_zone.snapshot, stackAudioMixerSettingsTop);
}

AudioMixerSnapshot stackAudioMixerSettingsTop => stackAudioMixerSettings.Count <= 0 ? mixer.defaultSnapshot : stackAudioMixerSettings[stackAudioMixerSettings.Count - 1].snapshot;

/// <summary>
/// Null endpoints fall back to the default snapshot, and identical endpoints are a no-op. Weights 0
/// and 1 make the mixer end fully on _to after _duration, which is one second when not given.
/// </summary>
void blendSpawnshot(AudioMixerSnapshot _from, AudioMixerSnapshot _to, float _duration = 1) {
if (_from == null) _from = mixer.defaultSnapshot;
if (_to == null) _to = mixer.defaultSnapshot;
if (_from == _to) return;

audioMixerBlendArray[0] = _from;
audioMixerBlendArray[1] = _to;

audioMixerBlendWeightArray[0] = 0;
audioMixerBlendWeightArray[1] = 1;

mixer.audioMixer.TransitionToSnapshots(audioMixerBlendArray, audioMixerBlendWeightArray, _duration);
}
#endregion mixer

#region slots

public AudioBackgroundMusicPlayer musicPlayer;
public DialogPlayer dialog;
public DefaultVolumes defaultVolumes;
public DialogBank dialogBank;

/// Max number of sound effect that can be played at the same time.
/// beyond that limit, the sound will be dropped.
public int maxSimultaneousSounds = 32;
/// <summary>
/// Number of background music slots, built on the music player's GameObject.
/// </summary>
public int maxSimultaneousMusics = 4;

/// <summary>
/// Fixed pools built by createSlots. They stay null until initInternal runs in play mode.
/// </summary>
internal AudioSlot[] slotsSfx;
internal AudioSlot[] slotsBgm;

/// <summary>
/// One pooled AudioSource. isUsed marks it reserved from requestSlot until release. Its lifecycle
/// is reserve, play, an update each frame, then release once it is done.
/// </summary>
public class AudioSlot {
internal AudioSource source;
internal AudioNodes.Type type;
OnLoopDone onLoopDoneCallback;

public delegate void OnLoopDone();

/// <summary>
/// While a loop-done callback is registered, the source is kept non-looping. That way each pass
/// ends, isDone turns true and update can call the callback to start the next clip.
/// </summary>
public bool loop {
get { return source.loop; }
set {
if (onLoopDoneCallback != null) {
source.loop = false;
return;
}
source.loop = value;
}
}

/// <summary>
/// Both pool types give 1. Any other type value throws ArgumentOutOfRangeException.
/// </summary>
public float volumeMultiplier {
get {
switch (type) {
case AudioNodes.Type.Sfx:return 1f;
case AudioNodes.Type.BackgroundMusic:return 1f;
default:throw new ArgumentOutOfRangeException();
}
}
}

internal bool isUsed { get; private set; }

/// <summary>
/// Also clears looping right away, since the loop setter's guard only applies to later sets.
/// </summary>
public void registerOnLoopDone(OnLoopDone callback) {
onLoopDoneCallback = callback;
source.loop = false;
}

/// <summary>
/// Marks the slot reserved before anything plays, so requestSlot does not hand it out a second
/// time.
/// </summary>
internal void reserve() {
isUsed = true;
}

internal void play(AudioClip _clip, Object owner, AudioMixerGroup _audioMixerGroup) {
source.clip = _clip;
source.outputAudioMixerGroup = _audioMixerGroup;
source.enabled = true;
source.Play();
}

internal void play() {
source.enabled = true;
source.Play();
}

/// <summary>
/// When the source has finished, a registered loop-done callback is called and keeps the slot
/// reserved. Without one, the slot is released back to the pool.
/// </summary>
internal void update() {
if (isDone()) {
if (onLoopDoneCallback != null) {
onLoopDoneCallback();
return;
}
release();
}
}

/// <summary>
/// A looping source never counts as done. A reserved slot whose source was never enabled by play is
/// not done either.
/// </summary>
internal bool isDone() {
return isUsed && source.enabled && !source.loop && !source.isPlaying;
}

/// <summary>
/// Resets the source to neutral values so the next user starts from a known state. Volume 0 keeps
/// it silent until a node applies its own volume.
/// </summary>
internal void release() {
source.Stop();
isUsed = false;
source.enabled = false;
source.clip = null;
source.volume = 0;
source.pitch = 1;
source.loop = false;
onLoopDoneCallback = null;
}

/// <summary>
/// Frees a slot that is marked used but holds no clip, so it can be reused.
/// </summary>
internal void autoCorrect() {
if (isUsed && source.clip == null) release();
}
}

/// <summary>
/// Publishes this instance as Manager.audio. Slots are only built in play mode.
/// </summary>
protected override void initInternal(){
Manager.audio = this;
if (Application.isPlaying) {
createSlots(gameObject, maxSimultaneousSounds, ref slotsSfx, AudioNodes.Type.Sfx);
createSlots(musicPlayer.gameObject, maxSimultaneousMusics, ref slotsBgm, AudioNodes.Type.BackgroundMusic);
}
}

/// <summary>
/// Reuses AudioSources already on root, then adds or destroys sources until exactly maxSlots
/// remain. Example: 5 existing and maxSlots 32 means 27 are added; 40 existing means the last 8 are
/// destroyed immediately. Every source starts disabled and fully 2D (spatialBlend 0).
/// </summary>
void createSlots(GameObject root, int maxSlots, ref AudioSlot[] slots, AudioNodes.Type _type) {

var sources = root.GetComponents<AudioSource>();
var n = sources.Length;
if (n < maxSlots) {
Array.Resize(ref slots, maxSlots);
Array.Resize(ref sources, maxSlots);
for (var i = n; i < maxSlots; i++) {
var s = root.AddComponent<AudioSource>();
sources[i] = s;
}
}
else if (n > maxSlots) {
for (var i = maxSlots; i < n; i++) {
var s = sources[i];
Object.DestroyImmediate(s);
}
Array.Resize(ref sources, maxSlots);
}

slots = new AudioSlot[maxSlots];

for (var i = 0; i < maxSlots; i++) {
var s = sources[i];
s.enabled = false;
s.spatialBlend = 0;
var slot = slots[i] = new AudioSlot();
slot.source = s;
slot.type = _type;
}
}

/// <summary>
/// Searches the sfx pool before the music pool. A slot in neither gives id -1 with type Sfx.
/// </summary>
public void findSlotId(AudioSlot slot, out int id, out AudioNodes.Type slotType) {
id = -1;
slotType = AudioNodes.Type.Sfx;
for (var i = 0; i < slotsSfx.Length; i++)
if (slotsSfx[i] == slot) {
id = i;
slotType = AudioNodes.Type.Sfx;
return;
}
for (var i = 0; i < slotsBgm.Length; i++)
if (slotsBgm[i] == slot) {
id = i;
slotType = AudioNodes.Type.BackgroundMusic;
return;
}
}


/// <summary>
/// Returns the first free slot in array order, after autoCorrect has freed reserved slots that have
/// no clip. It returns null when all are busy, and callers then drop or retry the sound.
/// </summary>
AudioSlot requestSlot(bool bSfx = true) {
var slots = bSfx ? slotsSfx : slotsBgm;
foreach (var s in slots) {
s.autoCorrect();
if (!s.isUsed) {
s.reserve();
return s;
}
}
return null;
}

#endregion
#region allClips

/// <summary>
/// Clips started through playThisFrame. Update clears it after the node and slot updates, so it
/// only holds clips started since that point.
/// </summary>
readonly List<AudioClip> audioLoopPlayingThisFrame = new List<AudioClip>(10);

/// <summary>
/// Nodes update first so new sounds reserve their slots. The slot pass then frees finished sources.
/// The zone update runs last, with the current microphone position.
/// </summary>
protected override void Update() {
dummy_Update();

updateAudioNodes();

foreach (var slot in slotsBgm)
slot.update();
foreach (var slot in slotsSfx)
slot.update();

audioLoopPlayingThisFrame.Clear();
updateSoundscapePlayer();
updateAudioMixerSettingZone();
}

/// <summary>
/// Fallback for Player lookups when no Player microphone is registered.
/// </summary>
AudioMicrophone defaultPlayerMicrophone;

public void pinDefaultPlayerMicrophone(Vector3 _position) {
if (defaultPlayerMicrophone) defaultPlayerMicrophone.pinPosition(_position);
}

public void unpinDefaultPlayerMicrophone() {
if (defaultPlayerMicrophone) defaultPlayerMicrophone.unpinPosition();
}

/// <summary>
/// Index 0 of each list is the entry with the lowest priority value, because register sorts in
/// ascending order. Camera lookups have no fallback and return null when none is registered.
/// </summary>
public AudioMicrophone getMicrophone(AudioMicrophone.Type _type) {
switch (_type) {
case AudioMicrophone.Type.Camera:
if (microphones.isNullOrEmpty()) return null;
return microphones[0];
case AudioMicrophone.Type.Player:
if (microphonesPlayer.isNullOrEmpty()) return defaultPlayerMicrophone;
return microphonesPlayer[0];
default:
return null;
}
}

readonly List<AudioMicrophone> microphones = new List<AudioMicrophone>(10);
readonly List<AudioMicrophone> microphonesPlayer = new List<AudioMicrophone>(10);



/// <summary>
/// A PlayerDefault microphone replaces the single default reference and is not added to any list.
/// Other microphones go to the player or camera list once each, and the list is sorted ascending by
/// priority. Example: priorities 5 and 2 put the 2 first. List.Sort is not stable, so the order of
/// equal priorities is not fixed.
/// </summary>
public void register(AudioMicrophone _microphone) {
if (_microphone.type == AudioMicrophone.Type.PlayerDefault) {
defaultPlayerMicrophone = _microphone;
return;
}

var microphonsArr = _microphone.type == AudioMicrophone.Type.Player ? microphonesPlayer : microphones;
if (microphonsArr.Contains(_microphone)) return;

microphonsArr.Add(_microphone);
if (microphonsArr.Count <= 1) return;

microphonsArr.Sort((_m1, _m2) => { return _m1.priority.CompareTo(_m2.priority); });
}

/// <summary>
/// A PlayerDefault microphone only clears the default if it is the current one. Otherwise it falls
/// through to removal from both lists, like any other microphone.
/// </summary>
public void unregister(AudioMicrophone _microphone) {
if (_microphone.type == AudioMicrophone.Type.PlayerDefault && defaultPlayerMicrophone == _microphone) {
defaultPlayerMicrophone = null;
return;
}

microphones.Remove(_microphone);
microphonesPlayer.Remove(_microphone);
}

/// <summary>
/// Records the clip before starting it, so isPlayingThisFrame sees it.
/// </summary>
public void playThisFrame(AudioSlot _slot, AudioClip _audioClip, Object _owner, AudioMixerGroup _audioMixerGroup) {
audioLoopPlayingThisFrame.Add(_audioClip);
_slot.play(_audioClip, _owner, _audioMixerGroup);
}

public bool isPlayingThisFrame(AudioClip _audioClip) {
return audioLoopPlayingThisFrame.Contains(_audioClip);
}

public float tempAudioSourceMaxVolume = 0.4f;

#endregion
#region AudioNodes

/// <summary>
/// Only the first handler with this asset is checked. Handlers leave the list once all their nodes
/// are done, so an absent asset reads as not playing.
/// </summary>
public bool isPlaying(AudioNodes _nodes) {
for (var i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
if (h.asset == _nodes)
return !h.AllDone();
}
return false;
}

/// <summary>
/// Counts reserved music slots, including ones reserved for a clip that is not yet audible.
/// </summary>
public bool isAnyBackgroundMusicPlaying {
get {
foreach (var s in slotsBgm) {
if (s.isUsed) return true;
}

return false;
}
}

public bool isPlaying(AudioNodesHandler _handler) {
for (var i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
if (h == _handler)
return !h.AllDone();
}
return false;
}

/// <summary>
/// Only sfx slots are released, and all loop-sharing counts are cleared. Handlers stay in the list.
/// On their next update, each of their nodes sees its slot unused and turns Done.
/// </summary>
public void stopAllImmediate() {
foreach (var slot in slotsSfx) slot.release();
audioNodeShareLoopRefcounters.clear();
}

/// <summary>
/// setup builds the node instances and may start Start nodes in this same call. Adding the handler
/// to the list lets updateAudioNodes drive it every frame. The returned handle is what stop
/// expects.
/// </summary>
public AudioNodesHandler play(AudioNodes _nodes, bool _onlyLoop, IAudioAttenuationSource _attenuationSource, AudioMixerGroup _audioMixerGroup = null) {
var h = new AudioNodesHandlerInternal(_attenuationSource);
h.setup(_nodes, _onlyLoop, _audioMixerGroup);
audioNodesHandlers.Add(h);
return h;
}

/// <summary>
/// A null handle is ignored. The caller's reference is cleared. The handler stays in the list until
/// its nodes report done, which lets fade-outs finish.
/// </summary>
public void stop(ref AudioNodesHandler handler, bool _onlyLoop, bool _instant = false) {
if (handler == null) return;
var h = (AudioNodesHandlerInternal)handler;
h.stop(_onlyLoop, _instant);
handler = null;
}

/// <summary>
/// Runtime state of one AudioNode inside a handler. state runs from WaitingForDependingNode through
/// Playing to Done, while started records whether a slot was acquired and played. Times come from
/// Time.time in seconds, but asset ranges are in milliseconds, hence the many *1000 conversions.
/// </summary>
public class NodeInstance {

protected AudioSlot slot;
protected float timeSetup;
protected float timeStart;
protected float timeFadeInDone;
protected float timeDurationContraint;
protected float timeStartFadeOut;
protected float timeElapsed;
protected float delayStart;
protected FadeState fadeState;
protected bool started;
protected bool stopRequired;
protected AudioClip clip;
//nodes
public AudioNodesHandlerInternal handler { get; protected set; }
public AudioNode asset { get; protected set; }
public AudioNodes audioNodes { get; protected set; }
float nodeVolume;
float panning;
float fadeOutStartVolume;
float attenuationFactor = 1;
int attenuationFrame = -1;



public State state { get; protected set; }
public bool done {get {return state == State.Done;} }

public enum State {
WaitingForDependingNode,
Playing,
Done
}
public enum FadeState {
None,
In,
InDone,
Out,
OutDone
}

public void copySlotAndClip(out AudioSlot _slot, out AudioClip _clip) {
_slot = slot;
_clip = clip;
}

/// <summary>
/// Maps t from 0 to 1 onto the span between the curve's first and last key. Example: keys at times
/// 0 and 2 with t = 0.25 evaluate the curve at 0.5. Curves with fewer than two keys leave the pitch
/// unchanged.
/// </summary>
public void externalPitchCurveUpdate(float t) {
if (!asset.usePitchCurve) return;

if (slot != null && slot.source != null) {
var k = asset.pitchCurve.keys.Length;
if (k > 1) {
var t1 = asset.pitchCurve.keys[0].time;
var t2 = asset.pitchCurve.keys[k-1].time;
slot.source.pitch = asset.pitchCurve.Evaluate(Mathf.Lerp(t1, t2, t));
}
}
}

/// <summary>
/// Fading loops start silent only when they are the first sharer of their AudioNode, or when
/// multiple play is allowed, so that joining an already audible shared loop does not restart its
/// fade. checkStartDelay may put the state back to waiting. The final update lets an undelayed
/// Start node begin in the same frame.
/// </summary>
public void setup(AudioNodesHandlerInternal _handler, AudioNode _asset, AudioNodes _audioNodes, bool onlyLoop) {
handler = _handler;
asset = _asset;
audioNodes = _audioNodes;

timeSetup = Time.time;
nodeVolume = asset.volume;

if (asset.useFade) {
if (asset.type != AudioNode.AudioNodeType.Loop) {
//direct fade
goToFadeState(FadeState.In);
}
else {
//loop
if (AudioNodes.allowLoopMultiplePlay || Manager.audio.audioNodeShareLoopRefcounters.getRefCount(asset) == 0)
goToFadeState(FadeState.In);
}
}

state = State.Playing;

checkStartDelay();
checkDurationConstraint();

update();
}

/// <summary>
/// Example: node volume 0.8, multiplier 1 and attenuation 0.5 give a source volume of 0.4.
/// </summary>
void applyVolume() {
slot.source.volume = nodeVolume * slot.volumeMultiplier * attenuationFactor;
slot.source.panStereo = panning;
}

/// <summary>
/// BasedOnFade maps fade progress onto the curve: fade-in covers 0 to 0.5, the held level is 0.5,
/// and fade-out covers 0.5 to 1. Example: halfway through a fade-in gives 0.25; a fade-out that has
/// lost a quarter of its start volume gives 0.625. None and OutDone use 0.
/// </summary>
void updatePitchCurve() {
if (!asset.usePitchCurve ||
asset.externalUpdateHandling) return;

switch (asset.pitchInternalHandlingMode) {
case AudioNode.PitchInternalHandlingMode.BasedOnInternalSpeed:
{
externalPitchCurveUpdate((Time.time * asset.internalUpdateSpeed) % 1f);
}break;
case AudioNode.PitchInternalHandlingMode.BasedOnAttenuation:
{
externalPitchCurveUpdate(attenuationFactor);
}break;
case AudioNode.PitchInternalHandlingMode.BasedOnFade:
{
float t = 0;
switch (fadeState) {
case FadeState.In:
float t1 = 0;
if (asset.volume > 0) {
t1 = nodeVolume / asset.volume;
}
t = Mathf.Lerp(0, 0.5f, t1);
break;
case FadeState.InDone:
t = 0.5f;
break;
case FadeState.Out:
float t2 = 0;
if (fadeOutStartVolume > 0) {
t2 = 1 - nodeVolume / fadeOutStartVolume;
}
t = Mathf.Lerp(0.5f, 1, t2);
break;
}
externalPitchCurveUpdate(t);
}break;
}
}

/// <summary>
/// Non-loop nodes read their own attenuation source every call. Loop nodes that share an AudioNode
/// combine all sharers that have a source: the closest distance, the highest multiplier, and the
/// panning of the sharer that first reaches that highest multiplier. The result is pushed to every
/// sharer, so they all play at one level. If no sharer has a source, the factor is 1 with centred
/// panning.
/// </summary>
public void updateAttenuation(bool bInit = false) {
if (handler.AttenuationSource == null) return;

if (asset.type != AudioNode.AudioNodeType.Loop) {
float _attenuationMultiplier = handler.AttenuationSource.EvaluateAttenuationMultiplier(asset);
float minDistance = handler.AttenuationSource.EvalutateDistance(asset);
float _panning = handler.AttenuationSource.EvaluatePanning(asset);
forceAttenuationFactor(getAttenuationFactor(minDistance, _attenuationMultiplier), _panning);
return;
}

//loop attenuation calculation is done to share similar audioNodes loop
if (attenuationFrame >= Time.frameCount) return;

var minDistanceMin = float.MaxValue;
var attenuationMultiplierMax = float.MinValue;
var attenuationMultiplier = -1f;
var panning = 0f;

// With multiple play allowed, each instance plays on its own and counts as a single loop here.
var loops = AudioNodes.allowLoopMultiplePlay ? 1 : Manager.audio.audioNodeShareLoopRefcounters.getRefCount(asset);
if (loops > 1) {
var hasSource = false;
var _refs = Manager.audio.audioNodeShareLoopRefcounters.getReferencers(asset);
for (int i = 0; i < _refs.Count; i++) {
var n = (NodeInstance)_refs[i];
var _haveSource = n.handler.AttenuationSource != null;
if (_haveSource) {
var _minDistance = n.handler.AttenuationSource.EvalutateDistance(asset);
if (_minDistance < minDistanceMin) minDistanceMin = _minDistance;

hasSource = true;
attenuationMultiplier = Math.Max(n.handler.AttenuationSource.EvaluateAttenuationMultiplier(asset), attenuationMultiplier);
if (attenuationMultiplier > attenuationMultiplierMax) {
attenuationMultiplierMax = attenuationMultiplier;
panning = n.handler.AttenuationSource.EvaluatePanning(asset);
}
}
}
if (!hasSource) {
attenuationMultiplier = 1;
panning = 0;
}
}
else {
minDistanceMin = evaluateAttenuationDistance();
attenuationMultiplier = evaluateAttenuationMultiplier();
panning = evaluatePanning();
}

float _finalFactor = getAttenuationFactor(minDistanceMin, attenuationMultiplier);
if (loops > 1) {
var _refs = Manager.audio.audioNodeShareLoopRefcounters.getReferencers(asset);
for (int i = 0; i < _refs.Count; i++) {
var n = (NodeInstance)_refs[i];
n.forceAttenuationFactor(_finalFactor, panning);
}
return;
}

forceAttenuationFactor(_finalFactor, panning);
}

/// <summary>
/// The factor equals the multiplier; minDistance does not change the result.
/// </summary>
float getAttenuationFactor(float minDistance, float attenuationMultiplier) {
return attenuationMultiplier;
}

/// <summary>
/// Without a source, the distance is infinite, the multiplier is 1 and the panning is centred. This
/// is the neutral case.
/// </summary>
public float evaluateAttenuationDistance() {
var source = handler.AttenuationSource;
if (source == null) return float.MaxValue;
return source.EvalutateDistance(asset);
}

public float evaluateAttenuationMultiplier() {
var source = handler.AttenuationSource;
if (source == null) return 1f;
return source.EvaluateAttenuationMultiplier(asset);
}

public float evaluatePanning() {
var source = handler.AttenuationSource;
if (source == null) return 0;
return source.EvaluatePanning(asset);
}

/// <summary>
/// Stamps the frame so the loop path in updateAttenuation skips its own computation later in the
/// same frame.
/// </summary>
public void forceAttenuationFactor(float _factor, float _panning) {
attenuationFactor = _factor;
attenuationFrame = Time.frameCount;
panning = _panning;
}

/// <summary>
/// Returns true when this call turns the node Done through a dropped start or through losing its
/// slot. The handler then lowers its counter for that node type. A node that is already Done
/// returns false.
/// </summary>
public bool update() {
if (state == State.Done) return false;

if (started) {
timeElapsed = (Time.time - timeStart);
checkFadeAndTimeConstraint();
updateAttenuation();
updatePitchCurve();
applyVolume();
}
else {
tryStart();
// A node dropped in tryStart is reported once so the handler lowers its counter.
if (state == State.Done) return true;
}


// The slot was released elsewhere, for example by realStop or stopAllImmediate, so this node is
// finished.
if (slot != null && !slot.isUsed) {
slot = null;
state = State.Done;
return true;
}
return false;
}

/// <summary>
/// Restarts timeSetup, so a start delay counts from the moment the dependency released this node
/// rather than from setup.
/// </summary>
public void dependencyStart() {
if (state == State.WaitingForDependingNode) {
state = State.Playing;
timeSetup = Time.time;
}
}

/// <summary>
/// delayStart is in milliseconds and elapsed time is in seconds times 1000. Example: with a delay
/// of 250 and 0.1 s elapsed, 100 &lt; 250, so it waits. With no slot, loops clear started and retry
/// on the next frame, while other nodes are dropped. For shared loops, only the referencer that
/// raises the count to 1 plays; the others use the slot already adopted in chooseClip.
/// </summary>
protected void tryStart() {
if (started) return;
if (state == State.WaitingForDependingNode) return;

if (delayStart > 0 &&
delayStart > (Time.time - timeSetup) * 1000) return;

started = true;
timeStart = Time.time;
timeFadeInDone = Time.time;

if (slot == null) chooseClipAndSlot();

if (slot == null) {
if (asset.type == AudioNode.AudioNodeType.Loop) {
//retry
started = false;
return;
}

state = State.Done;
return;
}

state = State.Playing;

if (clip != null) {
//loop sharing
if (asset.type == AudioNode.AudioNodeType.Loop) {
var _loopsInstance = AudioNodes.allowLoopMultiplePlay ? 1 : Manager.audio.audioNodeShareLoopRefcounters.increaseRefCount(asset, this);
if (_loopsInstance == 1) {
playSlotClip();
}
return;
}

playSlotClip();
}
}

/// <summary>
/// bForce comes from the loop-done callback. It keeps the current loop flag and volume and only
/// chooses a new pitch and offset before playing. In the normal path, pitch, loop and volume are
/// set before the offset and before play.
/// </summary>
protected void playSlotClip(bool bForce = false) {
choosePitch();
if (!bForce) {
chooseLoop();
checkVolume();
}
checkOffset();
Manager.audio.playThisFrame(slot, clip, handler.asset, handler.audioMixerGroup);
}


/// <summary>
/// An instant stop ends the node at once. Stop nodes ignore unforced stops because they play as
/// part of stopping. The first call sets stopRequired and, for loops, releases waiting Stop nodes;
/// checkFadeAndTimeConstraint then fades the node and calls stop again, which reaches realStop.
/// </summary>
public void stop(bool bForce = false, bool _instant = false) {
if (_instant) {
stopRequired = true;
realStop();
return;
}

if (!bForce && asset.type == AudioNode.AudioNodeType.Stop) {
return;
}

//goes into stop state and let us update
if (!stopRequired) {
if (asset.type == AudioNode.AudioNodeType.Loop) {
handler.triggerDependencyStarts(AudioNode.AudioNodeType.Stop);
}
stopRequired = true;
return;
}
realStop();
}

/// <summary>
/// A shared loop releases its slot only when the last referencer leaves. With multiple play
/// allowed, _loops is 0 and the slot is always released.
/// </summary>
void realStop() {
if (slot != null) {
if (asset.type == AudioNode.AudioNodeType.Loop) {
var _loops = AudioNodes.allowLoopMultiplePlay ? 0 : Manager.audio.audioNodeShareLoopRefcounters.decreaseRefCount(asset, this);
if (_loops == 0) slot.release();
}else
slot.release();
}
//notify.. goto done State
state = State.Done;
}

/// <summary>
/// Entering Out records the current volume, so the fade-out starts from the level reached even
/// during a fade-in. Entering InDone records the time that the duration constraint is measured
/// from. Asking for the current state again keeps those timestamps.
/// </summary>
protected void goToFadeState(FadeState nextFadeState) {
if (fadeState == nextFadeState) return;
switch (nextFadeState) {
case FadeState.Out:
timeStartFadeOut = Time.time;
fadeOutStartVolume = nodeVolume;
break;
case FadeState.InDone:
timeFadeInDone = Time.time;
break;
}
fadeState = nextFadeState;
}

/// <summary>
/// Example: fadeInMs 500 with 250 ms elapsed gives t = 0.5 before smoothing, so half the volume.
/// The duration constraint is measured from timeFadeInDone, which equals timeStart for nodes that
/// do not fade. Example: a constraint of 2000 stops the node 2 s after fade-in ends. A required
/// stop either starts the fade-out or, without fade, ends the node at once.
/// </summary>
protected void checkFadeAndTimeConstraint() {
if (asset.useFade) {
//fading
switch (fadeState) {
case FadeState.In:
float t;
if (asset.fadeInMs > 0) {
var timeFadeInMs = (Time.time - timeStart) * 1000;
t = Mathf.Clamp(timeFadeInMs / asset.fadeInMs, 0, 1);
if (!asset.linearFade) {
t = t.smooth();
}
}
else {
t = 1;
}
nodeVolume = Mathf.Lerp(0, asset.volume, t);
if (t >= 1) goToFadeState(FadeState.InDone);
break;
case FadeState.Out:
{
float t1;
if (asset.fadeOutMs > 0) {
var timeFadeOutMs = (Time.time - timeStartFadeOut) * 1000;
t1 = Mathf.Clamp(timeFadeOutMs / asset.fadeOutMs, 0, 1);
if (!asset.linearFade) {
t1 = t1.smooth();
}
}
else {
t1 = 1;
}
nodeVolume = Mathf.Lerp(fadeOutStartVolume, 0, t1);
if (t1 >= 1) goToFadeState(FadeState.OutDone);
}break;
// The fade-out is complete: this second stop call takes the realStop branch because stopRequired
// is already set.
case FadeState.OutDone:
stop();
break;
}
}

if (asset.useDurationConstraint) {
if (fadeState != FadeState.In) {
var _timeElapsedMs = (Time.time - timeFadeInDone) * 1000;
if (_timeElapsedMs >= timeDurationContraint) {
if (!stopRequired) stop();
}
}
}

//actual stop with fade
if (stopRequired) {
if (asset.useFade) {
if (fadeState != FadeState.OutDone) goToFadeState(FadeState.Out);
}
else {
state = State.Done;
stop();
}
}
}


/// <summary>
/// The clip is chosen first because chooseClip may adopt a shared loop's slot, and chooseSlot then
/// keeps that slot.
/// </summary>
protected void chooseClipAndSlot() {
clip = chooseClip(AudioNodes.allowLoopMultiplePlay);
slot = chooseSlot();
}

/// <summary>
/// Sequential goes from lastClipID to (lastClipID + 1) % count. Example: last 2 with 3 clips gives
/// 0. Modes not named here always use index 0. lastClipID is stored on the asset, so all instances
/// of one AudioNode share one sequence. For loops, a running instance of the same node in a handler
/// that has loops replaces both the clip and this.slot. An empty clip list gives null, and the node
/// then finds no slot.
/// </summary>
protected AudioClip chooseClip(bool _doNotConsiderSharedLoop = false) {
AudioClip _c;
if (asset.clips.Length > 0) {
var i = 0;
if (asset.clipSelectionMode == AudioNode.ClipSelectionMode.RandomNoRepeat || 
asset.clipSelectionMode == AudioNode.ClipSelectionMode.RandomNoRepeatEachLoop) {
i = ZaltaTia.RandomExt.randomNoImmediateRepeat(asset.lastClipID, 0, asset.clips.Length);
}
else if (asset.clipSelectionMode == AudioNode.ClipSelectionMode.Sequential) {
i = (asset.lastClipID + 1) % asset.clips.Length;
}
asset.lastClipID = i;
_c = asset.clips[i];

//optim: sharing loop.. so we change again the pointer contents
if (!_doNotConsiderSharedLoop && asset.type == AudioNode.AudioNodeType.Loop) {
AudioClip _otherClip;
AudioSlot _slot;
Manager.audio.getAudioNodeLoopSharedSlotAndClip(asset, out _slot, out _otherClip);
if (_slot != null) {
slot = _slot;
_c = _otherClip;
}
}
}
else {
_c = null;
}

return _c;
}

/// <summary>
/// The handler's asset type decides the pool: Sfx assets use the sfx pool and all others use the
/// music pool. Loops with several clips in Sequential or RandomNoRepeatEachLoop mode get a
/// loop-done callback, so each pass picks the next clip.
/// </summary>
protected AudioSlot chooseSlot() {
var _slot = slot;
if (clip != null && _slot == null) {
_slot = Manager.audio.requestSlot(handler.asset.type == AudioNodes.Type.Sfx);
if (_slot != null) {
if (asset.type == AudioNode.AudioNodeType.Loop && asset.clips.Length > 1) {
if (asset.clipSelectionMode == AudioNode.ClipSelectionMode.Sequential || asset.clipSelectionMode == AudioNode.ClipSelectionMode.RandomNoRepeatEachLoop) {
_slot.registerOnLoopDone(onLoopDoneCallback);
}
}
}
}

return _slot;
}

/// <summary>
/// Chooses the next clip without looking at shared loops and replays it on the same slot through
/// the forced path.
/// </summary>
protected void onLoopDoneCallback() {
clip = chooseClip(true);
playSlotClip(true);
}

protected int findClipIndex(AudioClip clipToFind) {
for (var i = 0; i < asset.clips.Length; i++) {
if (asset.clips[i] == clipToFind) return i;
}
return -1;
}

protected void chooseLoop() {
slot.loop = asset.type == AudioNode.AudioNodeType.Loop;
}

/// <summary>
/// Pitches with absolute value below about 0.0316 fall back to 1. Example: 0.02 squared is 0.0004,
/// which is below 0.001.
/// </summary>
protected void choosePitch() {
float p;
if (asset.usePitchCurve) {
if (asset.externalUpdateHandling) {
p = asset.pitchCurve.Evaluate((Time.time * asset.internalUpdateSpeed) % 1f);
}
else {
p = asset.pitchCurve.Evaluate(0);
}
}
else {
p = Mathf.Lerp(asset.pitchMin, asset.pitchMax, UnityEngine.Random.value);
}

if (p * p < 1e-3) p = 1;
slot.source.pitch = p;
}

/// <summary>
/// Nodes that fade start from 0 and rise through checkFadeAndTimeConstraint.
/// </summary>
protected void checkVolume() {
nodeVolume = asset.useFade ? 0 : asset.volume;
updateAttenuation(true);
applyVolume();
}

/// <summary>
/// With a delay, only Stop nodes wait for a dependency, so a delayed Loop starts after its delay
/// without waiting for Start nodes. Without a delay, every node that is not a Start node waits to
/// be released by dependingStarts.
/// </summary>
protected void checkStartDelay() {
if (asset.useDelay) {
delayStart = UnityEngine.Random.Range(asset.delayStartRange1Ms, asset.delayStartRange2Ms);
if (asset.type == AudioNode.AudioNodeType.Stop) {
state = State.WaitingForDependingNode;
}
}
else {
if (asset.type != AudioNode.AudioNodeType.Start) {
state = State.WaitingForDependingNode;
}
}
}

/// <summary>
/// Picks a random duration in milliseconds within the asset's range.
/// </summary>
protected void checkDurationConstraint() {
if (asset.useDurationConstraint) {
timeDurationContraint = Mathf.Lerp(asset.durationConstraintRange1Ms, asset.durationConstraintRange2Ms, UnityEngine.Random.value);
}
}

/// <summary>
/// Converts the millisecond range into fractions of the clip and then into samples. Example: a 2 s
/// clip at 44100 Hz has 88200 samples; a range of 500 to 1000 ms gives 0.25 to 0.5, so an offset
/// between 22050 and 44100. Clamping keeps offsets inside the clip.
/// </summary>
protected void checkOffset() {
if (asset.useOffset) {
var durationMs = clip.length * 1000f;
var _p1 = Mathf.Clamp(asset.offsetStartRange1Ms / durationMs, 0, 1);
var _p2 = Mathf.Clamp(asset.offsetStartRange2Ms / durationMs, 0, 1);
var samples = clip.samples;
var offset = (int)(samples * Mathf.Lerp(_p1, _p2, UnityEngine.Random.value));
slot.source.timeSamples = offset;
}
else {
slot.source.timeSamples = 0;
}
}

public void forceDoneState() {
realStop();
}
}

/// <summary>
/// counters holds, per node type, the number of instances not yet done, indexed by the enum value
/// cast to int. The array is sized by the count of enum values, so the values must run from 0
/// upward without gaps.
/// </summary>
public abstract class AudioNodesHandler {
public IAudioAttenuationSource AttenuationSource;
protected int[] counters = new int[((AudioNode.AudioNodeType[])Enum.GetValues(typeof(AudioNode.AudioNodeType))).Length];

protected AudioNodesHandler(IAudioAttenuationSource _attenuationSource) {
AttenuationSource = _attenuationSource;
}

/// <summary>
/// Handlers that still have loop nodes pending keep playing until stop is called.
/// </summary>
public bool needExternalTermination {
get { return loopNodeCount > 0; }
}

public void externalPitchCurveUpdate(float t) {
externalPitchUpdate(t);
}

protected int loopNodeCount {
get { return counters[(int)AudioNode.AudioNodeType.Loop]; }
}

public Vector3 position { get; set; }
public Quaternion rotation { get; set; }
protected virtual bool needExternalPitchUpdate() {
return false;
}

protected virtual void externalPitchUpdate(float t) {

}
}

public class AudioNodesHandlerInternal : AudioNodesHandler {

public AudioNodesHandlerInternal(IAudioAttenuationSource _attenuationSource) : base(_attenuationSource){}

public AudioNodes asset { get; protected set; }
public AudioMixerGroup audioMixerGroup { get; set; }

protected override bool needExternalPitchUpdate() {
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
if (node.asset.usePitchCurve) return true;
}
return false;
}

protected override void externalPitchUpdate(float t) {
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
node.externalPitchCurveUpdate(t);
}
}

List<NodeInstance> nodeInstances;
protected bool onlyLoop { get; set; }

/// <summary>
/// Disabled nodes are skipped, and so are Start nodes in loop-only mode. Only nodes not already
/// done are counted. Then pending phases are released in order. Example: an asset with only Loop
/// and Stop nodes has a Start count of 0, so its loops start right away while Stop nodes keep
/// waiting.
/// </summary>
public void setup(AudioNodes _asset, bool _onlyLoop, AudioMixerGroup _audioMixerGroup) {
onlyLoop = _onlyLoop;
asset = _asset;
audioMixerGroup = _audioMixerGroup;
nodeInstances = new List<NodeInstance>(asset.nodes.Count);
for (var i = 0; i < asset.nodes.Count; i++) {
var n = asset.nodes[i];
if (!n.enabled) continue;

if (n.type == AudioNode.AudioNodeType.Start && onlyLoop) continue;

var a = new NodeInstance();
a.setup(this, n, asset, onlyLoop);
nodeInstances.Add(a);

if (!a.done) counters[(int)n.type]++;
}

detectDependingStarts(AudioNode.AudioNodeType.Start);
detectDependingStarts(AudioNode.AudioNodeType.Loop);
}

/// <summary>
/// A handler with no instances counts as done.
/// </summary>
public bool AllDone() {
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
if (node.state != NodeInstance.State.Done)
return false;
}
return true;
}

/// <summary>
/// Each node that reports a transition lowers its type's counter and may release the next phase.
/// The result is true once all nodes are done, which lets updateAudioNodes remove the handler. An
/// empty handler is removed on its first update.
/// </summary>
public bool update() {
var nodeInstancesDoneCount = 0;
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
if (node.update()) {
counters[(int)node.asset.type]--;
detectDependingStarts(node.asset.type);
}

if (node.done) ++nodeInstancesDoneCount;
}

return nodeInstancesDoneCount == nodeInstances.Count;
}

/// <summary>
/// When no Start nodes remain, loops are released, or Stop nodes if there are no loops. When no
/// loops remain, Stop nodes are released. The Stop phase releases nothing after it.
/// </summary>
protected void detectDependingStarts(AudioNode.AudioNodeType type) {
if (type == AudioNode.AudioNodeType.Stop) return;

if (counters[(int)type] <= 0) {
switch (type) {
case AudioNode.AudioNodeType.Start:
dependingStarts(counters[(int)AudioNode.AudioNodeType.Loop] > 0 ? AudioNode.AudioNodeType.Loop : AudioNode.AudioNodeType.Stop);
break;
case AudioNode.AudioNodeType.Loop:
dependingStarts(AudioNode.AudioNodeType.Stop);
break;
}
}
}

/// <summary>
/// In loop-only mode, non-loop phases are finished instead of started. So a handler stopped with
/// _onlyLoop true skips its Stop nodes.
/// </summary>
protected void dependingStarts(AudioNode.AudioNodeType type) {
var onlyNew = onlyLoop && type != AudioNode.AudioNodeType.Loop;
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
if (node.asset.type == type) {
if (!onlyNew)
node.dependencyStart();
else
node.forceDoneState();
}
}
}

public void triggerDependencyStarts(AudioNode.AudioNodeType type) {
dependingStarts(type);
}

/// <summary>
/// With notDoneOnly, only Playing nodes are counted, so nodes that are still waiting are excluded.
/// </summary>
public int countNodeInstances(AudioNode audioNode, bool notDoneOnly = false) {
var count = 0;
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
if (node.asset == audioNode) {
if (notDoneOnly) {
if (node.state == NodeInstance.State.Playing)
count++;
}
else {
count++;
}
}
}
return count;
}


/// <summary>
/// Stores _onlyLoop before stopping, so dependingStarts calls triggered by these stops already see
/// the new mode.
/// </summary>
public void stop(bool _onlyLoop, bool _instant = false) {
onlyLoop = _onlyLoop;
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
node.stop(false, _instant);
}
}

/// <summary>
/// Returns true for the first instance of the node even when its slot or clip is still null.
/// </summary>
internal bool getAudioNodeLoopSharedSlotAndClip(AudioNode audioNode, ref AudioSlot sharedSlot, ref AudioClip sharedClip) {
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
if (node.asset == audioNode) {
node.copySlotAndClip(out sharedSlot, out sharedClip);
return true;
}
}
return false;
}

internal bool anyLoopPlaying() {
for (var i = 0; i < nodeInstances.Count; i++) {
var node = nodeInstances[i];
if (node.asset.type == AudioNode.AudioNodeType.Loop) {
if (!node.done) {
return true;
}
}
}
return false;
}
}

/// <summary>
/// Maps each key to the list of its referencers; the count is the list length, so adding the same
/// referencer twice counts twice. Keys stay in the dictionary after their list empties.
/// </summary>
public class RefCounter <T, R> {
readonly Dictionary<object, List<object>> refCounts = new Dictionary<object, List<object>>(10);

public int getRefCount(T type) {
List<object> list;
refCounts.TryGetValue(type, out list);

return list == null ? 0 : list.Count;
}

public List<object> getReferencers(T type) {
List<object> list;
refCounts.TryGetValue(type, out list);

return list;
}

/// <summary>
/// Removes one occurrence. An unknown key gives 0.
/// </summary>
public int decreaseRefCount(T type, R referencer) {
List<object> list;
if (refCounts.TryGetValue(type, out list)) {
list.Remove(referencer);
}

return list == null ? 0 : list.Count;
}

/// <summary>
/// The first referencer for a key gets 1. tryStart uses that value to pick the instance that
/// actually plays the shared loop.
/// </summary>
public int increaseRefCount(T type, R referencer) {
List<object> list;
refCounts.TryGetValue(type, out list);
if (list == null) {
list = new List<object>(10);
refCounts.Add(type, list);
}

//sometime we skip the decreaseRefCount and directly replace the launch order so we have the speciality of containing
list.Add(referencer);

return list.Count;
}

public void clear() {
refCounts.Clear();
}
}
readonly List<AudioNodesHandlerInternal> audioNodesHandlers = new List<AudioNodesHandlerInternal>(10);
public RefCounter<AudioNode, NodeInstance> audioNodeShareLoopRefcounters = new RefCounter<AudioNode, NodeInstance>();
/// <summary>
/// Handlers that finished this frame are collected here and removed after the loop, because the
/// list is not changed while it is being iterated.
/// </summary>
readonly List<AudioNodesHandlerInternal> audioNodesHandlersDone = new List<AudioNodesHandlerInternal>(10);

protected void updateAudioNodes() {
//delete the done ones
for (int i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
if(h.update()) audioNodesHandlersDone.Add(h);
}

if (audioNodesHandlersDone.Count > 0) {
for (int i = 0; i < audioNodesHandlersDone.Count; i++) {
var h = audioNodesHandlersDone[i];
audioNodesHandlers.Remove(h);
}
audioNodesHandlersDone.Clear();
}

}

public int countNodeInstances(AudioNodes audioNodes, AudioNode audioNode, bool notDoneOnly = false) {
var count = 0;
for (int i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
if (audioNodes == h.asset)
count += h.countNodeInstances(audioNode, notDoneOnly);
}
return count;
}

/// <summary>
/// Only handlers that still have pending loop nodes are searched. Both outputs stay null when no
/// handler matches.
/// </summary>
internal void getAudioNodeLoopSharedSlotAndClip(AudioNode audioNode, out AudioSlot sharedSlot, out AudioClip sharedClip) {
sharedSlot = null;
sharedClip = null;
for (var i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
if (h.needExternalTermination) {
if (h.getAudioNodeLoopSharedSlotAndClip(audioNode, ref sharedSlot, ref sharedClip))
return;
}
}
}

#endregion

#region editor

/// <summary>
/// Uses a normal non-instant stop, so fades still run. The handlers leave the list only once their
/// nodes are done.
/// </summary>
public void stopAudioNodesEditor(AudioNodes nodes) {
for (var i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
if (h.asset == nodes) {
var handler = (AudioNodesHandler)h;
stop(ref handler, false, false);
}
}
}

/// <summary>
/// Only the first matching handler is considered. Without _onlyLoop, its presence alone counts as
/// playing.
/// </summary>
public bool isAudioNodesPlayingEditor(AudioNodes nodes, bool _onlyLoop) {
for (var i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
if (h.asset == nodes) {
return _onlyLoop ? h.anyLoopPlaying() : true;
}
}
return false;
}

public void stopAudioNodesEditor() {
for (var i = 0; i < audioNodesHandlers.Count; i++) {
var h = audioNodesHandlers[i];
var handler = (AudioNodesHandler)h;
stop(ref handler, false, false);
}
}
#endregion

#region soundscape

public void triggerSoundscapeWithController(FeedbackController _feedbackController) {
CS_triggerSoundscapeWithController(_feedbackController);
}

/// <summary>
/// Triggers every registered soundscape using this controller. Only when none matches is the
/// controller played on the global feedback player.
/// </summary>
internal void CS_triggerSoundscapeWithController(FeedbackController _feedbackController) {
var found = false;
foreach (var s in soundscapes) {
if (s.feedbackController == _feedbackController) {
s.CS_triggerSoundscapeWithController();
found = true;
}
}

if (!found) Manager.feedback.globalFeedbackPlayer.play(_feedbackController);
}

public void stopSoundscapeWithController(FeedbackController _feedbackController) {
CS_stopSoundscapeWithController(_feedbackController);
}

/// <summary>
/// Matches are collected first and stopped in a separate pass, so soundscapes is not being
/// enumerated while the stop calls run. The global player is only used when no soundscape matches.
/// </summary>
internal void CS_stopSoundscapeWithController(FeedbackController _feedbackController) {
soundscapesToStop.Clear();

foreach (var s in soundscapes) {
if (s.feedbackController == _feedbackController) {
soundscapesToStop.Add(s);
}
}

if (soundscapesToStop.Count > 0) {
foreach (var s in soundscapesToStop) {
s.CS_stopSoundscapeWithController();
}
soundscapesToStop.Clear();
}
else {
Manager.feedback.globalFeedbackPlayer.stop(_feedbackController, false);
}
}

/// <summary>
/// Registers for season transitions and quest completion, and both only raise the re-evaluation
/// flag.
/// </summary>
protected override void Start() {
dummy_Start();
Manager.seasons.register((ISeasonTransitionStartListener)this);
QuestManager.onQuestComplete += onQuestComplete;
}

/// <summary>
/// Play and stop conditions are re-checked on the next Update rather than inside this event.
/// </summary>
void onQuestComplete(Quest _quest, BranchId _branch) {
needUpdatePlayStopOncondition = true;
}

void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to) {
needUpdatePlayStopOncondition = true;
}
#endregion
#region data

[SerializeField][Asset] protected SpatializationCurve volumeCamera;
[SerializeField][Asset] protected SpatializationCurve panningCamera;
[SerializeField][Asset] protected SpatializationCurve volumePlayer;
[SerializeField][Asset] protected SpatializationCurve panningPlayer;

public float volumeCameraDistOffsetPercentageWidth {get {return volumeCamera.distOffsetPercentageWidth;}}

public float panningCameraDistOffsetPercentageWidth { get { return panningCamera.distOffsetPercentageWidth; } }

/// <summary>
/// Returns null for microphone types other than Camera and Player; getPanningCurve does the same.
/// </summary>
public SpatializationCurve getVolumeCurve(AudioMicrophone.Type _microphoneType) {
switch (_microphoneType) {
case AudioMicrophone.Type.Camera:return volumeCamera;
case AudioMicrophone.Type.Player:return volumePlayer;
default:return null;
}
}

public SpatializationCurve getPanningCurve(AudioMicrophone.Type _microphoneType) {
switch (_microphoneType) {
case AudioMicrophone.Type.Camera:return panningCamera;
case AudioMicrophone.Type.Player:return panningPlayer;
default:return null;
}
}

/// <summary>
/// Players for shared soundscapes are keyed by controller and other players by soundscape.
/// soundscapePlayers lists each player once for the per-frame update. The pending list is a
/// first-in, first-out queue waiting for free music.
/// </summary>
readonly List<SoundscapePlayer> soundscapePlayers = new List<SoundscapePlayer>(10);
readonly List<SoundscapePlayer> soundscapePlayersPendingPlayBackgroundMusic = new List<SoundscapePlayer>(10);
readonly Dictionary<FeedbackController, SoundscapePlayer> soundscapePlayerPerFeedback = new Dictionary<FeedbackController, SoundscapePlayer>(10);
readonly Dictionary<Soundscape, SoundscapePlayer> soundscapePlayerNotShared = new Dictionary<Soundscape, SoundscapePlayer>(10);
readonly List<Soundscape> soundscapes = new List<Soundscape>(10);
readonly List<Soundscape> soundscapesToStop = new List<Soundscape>(10);

/// <summary>
/// Soundscapes without a controller are ignored. Shared soundscapes reuse one player per
/// controller; unshared ones get a player of their own.
/// </summary>
public void register(Soundscape _soundscape) {
var controller = _soundscape.feedbackController;
if (!controller) return;

soundscapes.addOnce(_soundscape);

SoundscapePlayer player;
if (_soundscape.shareFeedbackWithOtherSoundscape) {
if (!soundscapePlayerPerFeedback.TryGetValue(controller, out player)) {
player = new SoundscapePlayer();
soundscapePlayerPerFeedback.Add(controller, player);
soundscapePlayers.Add(player);
}
}
else {
if (!soundscapePlayerNotShared.TryGetValue(_soundscape, out player)) {
player = new SoundscapePlayer();
soundscapePlayerNotShared.Add(_soundscape, player);
soundscapePlayers.Add(player);
}
}
player.add(_soundscape);
}

/// <summary>
/// When the player is left empty, it is removed from its map, from the player list and from the
/// pending queue, so it is never updated or started again.
/// </summary>
public void unregister(Soundscape _soundscape) {
if (!_soundscape.feedbackController)return;

soundscapes.Remove(_soundscape);

var player = _soundscape.soundscapePlayer;
if (player == null) return;
player.remove(_soundscape);

if (player.isEmpty) {
if (_soundscape.shareFeedbackWithOtherSoundscape) {
soundscapePlayerPerFeedback.Remove(_soundscape.feedbackController);
}
else {
soundscapePlayerNotShared.Remove(_soundscape);
}

soundscapePlayers.Remove(player);
soundscapePlayersPendingPlayBackgroundMusic.Remove(player);
}
}

public void addToPendingBackgroundMusicPlay(SoundscapePlayer _player) {
soundscapePlayersPendingPlayBackgroundMusic.addOnce(_player);
}

public void cancelPendingBackgroundMusicPlay(SoundscapePlayer _player) {
soundscapePlayersPendingPlayBackgroundMusic.Remove(_player);
}

/// <summary>
/// Iterates over a copy, so stop calls that change the soundscape list do not break the loop.
/// Outside play mode it does nothing.
/// </summary>
public void stopBackgroundMusicPlay() {
if (!Application.isPlaying) return;

var _soundscapes = new List<Soundscape>(soundscapes);

foreach (var s in _soundscapes) {
s.stopBackgroundMusicPlay();
}
Manager.feedback.globalFeedbackPlayer.stopBackgroundMusicPlay();
}

/// <summary>
/// Checks soundscapes first and falls back to the global feedback player. Outside play mode it
/// always reads false.
/// </summary>
public bool hasAnyBackgroundMusicPlaying {
get {
if (!Application.isPlaying) return false;

var _soundscapes = new List<Soundscape>(soundscapes);

foreach (var s in _soundscapes) {
if (s.feedbackController) {
if (s.feedbackController.hasAnyBackgroundMusic && s.soundscapePlayer != null && s.soundscapePlayer.isPlaying) return true;
}
}

return Manager.feedback.globalFeedbackPlayer.isPlayingAnyBackgroundMusic();
}
}


bool needUpdatePlayStopOncondition;
/// <summary>
/// Conditions are re-evaluated once for each time the flag is raised. A queued player is started
/// only while no music slot is reserved, and only one per frame, the oldest in the queue.
/// </summary>
void updateSoundscapePlayer() {
if (needUpdatePlayStopOncondition) {
needUpdatePlayStopOncondition = false;
foreach (var p in soundscapePlayers) {
p.updatePlayStopOnCondition();
}
}

if (!Manager.audio.isAnyBackgroundMusicPlaying) {
if (soundscapePlayersPendingPlayBackgroundMusic.Count > 0) {
var p = soundscapePlayersPendingPlayBackgroundMusic[0];
soundscapePlayersPendingPlayBackgroundMusic.Remove(p);
p.onDeferredPlay();
}
}
}

#endregion




}
}
