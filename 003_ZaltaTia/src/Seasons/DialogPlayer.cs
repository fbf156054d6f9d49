/*
 * Plays a dialog's items in order as voiced subtitle lines, driven by two state machines.
 * dialogState handles starting, stopping and a queue of waiting dialogs. stepState walks each item
 * through a pre-delay, line display, an optional wait for an outside trigger and a closing delay.
 * Entry actions in goToDialogState and goToStepState can chain into further states within one
 * call. Update advances the current step from elapsed time, clip playback and the flags set by
 * skip(), triggerNextLine() and triggerNextStep(). Timing comes from the voice database and text
 * from the language database, both keyed by the item's textID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Swing;

#pragma warning disable

namespace ZaltaTia.Seasons
{
public abstract class DialogPlayer : ZaltaTia.BaseMonoBehaviour
{
    /// <summary>
    /// The lifecycle of a whole dialog; Stop and StopAll both end in WaitingPlay within the same
    /// call.
    /// </summary>
    private enum DialogState
    {
        WaitingPlay,
        Play,
        Stop,
        StopAll
    }

    /// <summary>
    /// Update handles every state except Invalid and FindNextLine; FindNextLine is only passed
    /// through inside goToStepState.
    /// </summary>
    private enum StepState
    {
        Invalid,
        ConsumingLinePreDelay,
        ConsumingLine,
        FindNextLine,
        StopWithDelay,
        WaitTriggerNextLine,
        WaitTriggerNextStep
    }

    public enum DialogType
    {
        Seed,
        Bear
    }

    private struct WaitItem
    {
        public Dialog   dialog;
        public bool     oneStepAtATime;
        public bool     oneLineAtATime;
        public bool     skippable;
    }

    private struct ProgressInfo
    {
        public int dialogItemId;
        public int lineId;
        public int lineCount;

        public void reset()
        {
            dialogItemId = 0;
            lineId = 0;
            lineCount = 0;
        }
    }

    /// <summary>
    /// The number of seconds the last line stays up before Stop, and how far into a later item's
    /// pre-delay the previous item's text is cleared.
    /// </summary>
    private const float                 postDisplayDelay = 1f;

    [SerializeField]
    public AudioSource                  audioSource = null;
    private ZaltaTia.Seasons.Dialog dialog = null;
    private bool                        skippable = false;
    private bool                        oneStepAtATime = false;
    private bool                        oneLineAtATime = false;
    private DialogState                 dialogState = DialogState.WaitingPlay;
    private StepState                   stepState = StepState.Invalid;
    /// <summary>
    /// This is reset to 0 on every step change and increased by Time.deltaTime at the end of each
    /// unpaused Update while in Play.
    /// </summary>
    private float                       timeInStepState = 0f;
    private ProgressInfo                progress = new ProgressInfo();
    /// <summary>
    /// These request flags are set by the public trigger and skip methods and consumed by Update in
    /// the matching step state.
    /// </summary>
    private bool                        doSkip = false;
    private bool                        doTriggerNextLine = false;
    private bool                        doTriggerNextItem = false;
    private readonly List<WaitItem>     waitingList = new List<WaitItem>();
    private bool                        paused = false;

    // public interface
    public void play(ZaltaTia.Seasons.Dialog _dialog, bool _oneStepAtATime = false, bool _oneLineAtATime = false, bool _stack = true, bool _skippable = false)
    {
        if (_dialog == null)
            return;

        // Without stacking, everything queued is dropped and the current dialog stops before this
        // one starts.
        if (!_stack)
            stopAll();
        else if (isPlaying)
        {
            // A queued dialog waits until the current one stops, and Stop takes the most recently
            // added one first.
            waitingList.addOnce(new WaitItem() { dialog = _dialog, oneStepAtATime = _oneStepAtATime, oneLineAtATime = _oneLineAtATime, skippable = _skippable });
            return;
        }

        dialog = _dialog;
        skippable = _skippable;
        oneStepAtATime = _oneStepAtATime;
        oneLineAtATime = _oneLineAtATime;
        goToDialogState(DialogState.Play);
    }

    public void stopAll()
    {
        goToDialogState(DialogState.StopAll);
    }

    public void skipSkippable()
    {
        // Skippable queued dialogs are dropped first, so stopping the current one can only pull a
        // non-skippable dialog from the queue.
        if (waitingList.Count > 0)
            waitingList.findAndRemoveAll(delegate (WaitItem _item)
            {
                return _item.skippable;
            });

        if (isPlaying && skippable)
            goToDialogState(DialogState.Stop);
    }

    public bool isPlaying
    {
        get { return dialog != null; }
    }

    public bool isPlayingDialogType(DialogType _dialogType)
    {
        if (!isPlaying)
            return false;

        // This is false outside Play and during the closing delay, when only the finished last
        // line is still shown.
        if (dialogState != DialogState.Play)
            return false;

        if (stepState == StepState.StopWithDelay)
            return false;

        var item = dialog.items[progress.dialogItemId];

        switch (_dialogType)
        {
            // The answer depends on a case-sensitive substring match in the current item's textID.
            case DialogType.Seed    : return item.textID.Contains("seed");
            case DialogType.Bear    : return item.textID.Contains("bear");
            default                 : return false;
        }
    }

    public bool isPlayingOnLineAtATime
    {
        get { return isPlaying && oneLineAtATime; }
    }

    public bool isPlayingOnStepAtATime
    {
        get { return isPlaying && oneStepAtATime; }
    }

    public bool isDialogPlaying(ZaltaTia.Seasons.Dialog _dialog)
    {
        return dialog == _dialog;
    }

    public int dialogItemId
    {
        get { return dialog ? progress.dialogItemId : -1; }
    }

    /////////////////////////////////////////////


    private void goToStepState(StepState _state)
    {
        // Asking for the current state again does nothing, so entry actions run only on real
        // changes; an entry action may call goToStepState again and chain several states in one
        // call.
        if (stepState == _state)
            return;

        var previousState = stepState;
        stepState = _state;
        timeInStepState = 0f;

        switch (stepState)
        {
        case StepState.WaitTriggerNextLine:
            display("");
            break;

        case StepState.WaitTriggerNextStep:
            display("");
            break;

        case StepState.ConsumingLinePreDelay:
            {
                var item = dialog.items[progress.dialogItemId];
                // A zero or negative pre-delay starts the line at once instead of waiting for a
                // frame.
                if (item.preDelay <= 0)
                    goToStepState(StepState.ConsumingLine);
            }
            break;

        case StepState.ConsumingLine:
            {
                var voiceDatabase = Manager.data.voicesDatabase;
                var item = dialog.items[progress.dialogItemId];
                var voiceEntry = voiceDatabase.getEntry(item.textID);
                // An entry without appear times has no lines to time, so the item is passed over.
                if (voiceEntry.appearTimes.isNullOrEmpty())
                    goToStepState(StepState.FindNextLine);
                else
                {
                    progress.lineCount = voiceEntry.lines.Length;

                    // play: the entry's lines follow their appear times within one play of the clip
                    if (progress.lineId == 0)
                    {
                        audioSource.clip = voiceEntry.audioClip;
                        audioSource.time = 0;
                        audioSource.Play();
                    }

                    // display
                    float current = (voiceEntry.appearTimes.isNullOrEmpty()) ? 0 : voiceEntry.appearTimes[progress.lineId];
                    // Each line is shown until the next line's appear time, and the last one until
                    // the entry's duration: appear times 0, 2.5 and 5 with a duration of 7 give
                    // 2.5, 2.5 and 2 seconds.
                    float next = (progress.lineId >= progress.lineCount - 1) ? voiceEntry.duration : voiceEntry.appearTimes[progress.lineId + 1];
                    float duration = next - current;

                    var langEntry = Manager.data.languageDatabase.getEntry(item.textID);
                    display(langEntry.lines[progress.lineId], duration);
                }
            }
            break;

        case StepState.FindNextLine:
            {
                // A wait's trigger comes back here from that wait, and then moves on.
                if (oneLineAtATime && previousState != StepState.WaitTriggerNextLine && previousState != StepState.WaitTriggerNextStep)
                {
                    goToStepState(StepState.WaitTriggerNextLine);
                    return;
                }
                else if (progress.lineId < progress.lineCount - 1)
                {
                    // A further line in the same item is consumed with no pre-delay.
                    progress.lineId++;
                    goToStepState(StepState.ConsumingLine);
                    return;
                }
                else
                {
                    // With both modes on, the end of an item needs triggerNextLine and then
                    // triggerNextStep, because a return from WaitTriggerNextLine still leads to
                    // WaitTriggerNextStep.
                    if (oneStepAtATime && previousState != StepState.WaitTriggerNextStep)
                    {
                        goToStepState(StepState.WaitTriggerNextStep);
                        return;
                    }
                    // last item
                    else if (progress.dialogItemId + 1 >= dialog.items.Length)
                    {
                        goToStepState(StepState.StopWithDelay);
                        return;
                    }
                    // next item 
                    else
                    {
                        progress.dialogItemId++;
                        var item = dialog.items[progress.dialogItemId];
                        var langEntry = Manager.data.languageDatabase.getEntry(item.textID);
                        progress.lineId = 0;
                        // lineCount is first taken from the language entry and is replaced from
                        // the voice entry once the line is consumed.
                        progress.lineCount = langEntry.lines.Length;
                    }
                }

                goToStepState(StepState.ConsumingLinePreDelay);
            }            
            break;
        }
    }

    private void goToDialogState(DialogState _state)
    {
        if (dialogState == _state)
            return;

        dialogState = _state;

        switch (dialogState)
        {
        case DialogState.Play:
            {
                doTriggerNextItem = false;

                audioSource.outputAudioMixerGroup = Manager.audio.mixer.voice;
                audioSource.volume = Manager.audio.defaultVolumes.dialogVolume;

                // After any Stop, stepState is Invalid here, so the move to ConsumingLinePreDelay
                // is a real change and runs its entry action.
                progress.reset();
                goToStepState(StepState.ConsumingLinePreDelay);

                playerActionBegin();
            }
            break;

        case DialogState.StopAll:
            {
                // The queue is cleared before Stop so that Stop cannot start a queued dialog.
                waitingList.Clear();
                goToDialogState(DialogState.Stop);
            }
            break;

        case DialogState.Stop:
            {
                // This runs before dialog is cleared because it reads dialog.playerAction.
                playerActionEnd();

                audioSource.Stop();
                dialog = null;
                skippable = false;
                display("");
                // Unlike display, this hides the subtitle even when the subtitles option is off.
                Manager.ui.subtitle.hide();
                goToStepState(StepState.Invalid);

                // The player returns to idle before the queue is read; because dialog is already
                // null, play() sees nothing playing and starts the queued dialog instead of
                // queuing it again.
                goToDialogState(DialogState.WaitingPlay);

                // check waiting list
                if (waitingList.Count > 0)
                {
                    // The most recently queued dialog plays next: with A and then B queued, B
                    // plays before A.
                    var waitItem = waitingList[waitingList.Count - 1];
                    waitingList.RemoveAt(waitingList.Count - 1);
                    play(waitItem.dialog, waitItem.oneStepAtATime, waitItem.oneLineAtATime, true, waitItem.skippable);
                }   
            }
            break;
        }
    }

    private void playerActionBegin()
    {
        // Only RestrictedMove takes player control here, and playerActionEnd releases it for the
        // same action.
        if (Manager.main.player == null || dialog == null || (dialog.playerAction == Dialog.PlayerAction.DoNothing))
            return;

        switch (dialog.playerAction)
        {
        case Dialog.PlayerAction.RestrictedMove:
            Manager.main.player.ai.beginControl(PlayerAI.Mode.WaitWithLimitedControls);
            break;
        }
    }

    private void playerActionEnd()
    {
        if (Manager.main.player == null || dialog == null || (dialog.playerAction == Dialog.PlayerAction.DoNothing))
            return;

        switch (dialog.playerAction)
        {
        case Dialog.PlayerAction.RestrictedMove:
            Manager.main.player.ai.endControl();
            break;
        }
    }

    protected override void Update()
    {
        dummy_Update();

        // A paused frame returns before the timer increases, so pauses do not count toward any
        // delay.
        if (paused)
            return;

        if (dialogState != DialogState.Play)
            return;

        switch (stepState)
        {
        case StepState.WaitTriggerNextLine:
            if (doTriggerNextLine)
            {
                doTriggerNextLine = false;
                goToStepState(StepState.FindNextLine);
            }
            break;

        case StepState.WaitTriggerNextStep:
            if (doTriggerNextItem)
            {
                doTriggerNextItem = false;
                goToStepState(StepState.FindNextLine);
            }
            break;

        case StepState.StopWithDelay:
            if (timeInStepState > postDisplayDelay)
                goToDialogState(DialogState.Stop);
            break;

        case StepState.ConsumingLinePreDelay:
            if (doSkip)
            {
                doSkip = false;
                // A skip during the pre-delay passes over the waiting line without playing it.
                goToStepState(StepState.FindNextLine);
                return;
            }

            {
                var item = dialog.items[progress.dialogItemId];
                bool hidePrevious = progress.dialogItemId > 0;
                // From the second item on, the previous text stays up until postDisplayDelay into
                // the pre-delay: with a preDelay of 3, it is cleared after 1 second and the next
                // line starts at 3.
                if (hidePrevious && timeInStepState > postDisplayDelay)
                    display("");
                bool next = timeInStepState >= item.preDelay;
                if (next)
                    goToStepState(StepState.ConsumingLine);
            }
            break;

        case StepState.ConsumingLine:
            if (doSkip)
            {
                doSkip = false;
                goToStepState(StepState.FindNextLine);
                return;
            }

            {
                var voiceDatabase = Manager.data.voicesDatabase;
                var item = dialog.items[progress.dialogItemId];
                var voiceEntry = voiceDatabase.getEntry(item.textID);
                bool hasClip = voiceEntry.audioClip != null;
                bool lastLine = progress.lineId >= progress.lineCount - 1;
                // A line ends at the next line's appear time; the last one when the clip has
                // stopped or, without a clip, once the entry's duration has elapsed.
                float end = lastLine ? voiceEntry.duration : voiceEntry.appearTimes[progress.lineId + 1];
                // Adding the line's own appear time makes timeInStepState count from the start of
                // the line: a line at 2.5 with the next at 5 ends once more than 2.5 seconds have
                // passed.
                bool next = (hasClip && lastLine) ? !audioSource.isPlaying : (end < voiceEntry.appearTimes[progress.lineId] + timeInStepState);
                if (next)
                    goToStepState(StepState.FindNextLine);
            }
            break;
        }

        timeInStepState += Time.deltaTime;
    }

    private void display(string _text, float _duration = 0f)
    {
        // With subtitles off, nothing is shown, but the voice still plays and the timing does not
        // change.
        if (UserOptions.subtitles)
            Manager.ui.subtitle.display(_text, _duration);    
    }

    public void skip()
    {
        // The flag stays set until a frame in ConsumingLinePreDelay or ConsumingLine consumes it.
        doSkip = true;
    }

    public void triggerNextLine()
    {
        // This is ignored unless the current dialog was started with one line at a time.
        if (!oneLineAtATime)
            return;

        doTriggerNextLine = true;
    }

    public void triggerNextStep()
    {
        if (!oneStepAtATime)
            return;

        doTriggerNextItem = true;
    }

    public void pause()
    {
        // Repeated calls do nothing, so the audio is paused or resumed only once for each change.
        if (paused)
            return;

        paused = true;
        audioSource.Pause();
    }

    public void unpause()
    {
        if (!paused)
            return;

        paused = false;

        audioSource.UnPause();
    }
}
}
