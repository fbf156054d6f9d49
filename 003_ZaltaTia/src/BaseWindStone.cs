/*
 * Runs a stone in two phases: repair steps raise repairStepDone to repairStepCount, then steps
 * during a twist interaction raise windReleaseStepDone to windReleaseStepCount. Start chooses an
 * InitContext from the two quest evaluators or the archive, and onInitFromContext sets the
 * animator, the travel entrance and the twist trigger for that context. repairStep saves the
 * counters through writeArchive, and Start restores them through readArchive. goToSubjectState
 * moves the player's control and the release camera subject between states. When the twist ends on
 * a released stone, doWindReleaseSequence marks the branch completed in the save and plays a
 * dialog picked by how many wind branches were already completed.
 */
using System;
using System.Collections;
using Boomlagoon.Json;
using ZaltaTia.Seasons;
using UnityEngine;

namespace ZaltaTia
{
    using BoxCameraSubject = ZaltaTia.Seasons.BoxCameraSubject;

    using Dialog = ZaltaTia.Seasons.Dialog;

    public abstract class BaseWindStone : BaseMonoBehaviour, ITwistReleasable, IArchiveClient, IEventListener<DebugCheatEvent>
    {
        #region data
		/// <summary>
		/// Snapshot of the two counters as stored in the archive. fromJson sets only the keys it
		/// finds, so a missing key keeps the current value, which is 0 in a struct built by the
		/// implicit conversion below.
		/// </summary>
		public struct ArchiveData
        {
            public int repairStepDone;
            public int windReleaseStepDone;

            public JsonObject toJson()
            {
                var json = new JsonObject();
                // The "__type" tag is written, but fromJson does not read it.
                json.Add("__type", "BaseWindStone_ArchiveData");
                json.Add("repairStepDone", repairStepDone);
                json.Add("windReleaseStepDone", windReleaseStepDone);
                return json;
            }
            public void fromJson(JsonObject _json)
            {
                JsonValue val;
                if (_json.TryGetValue("repairStepDone", out val)) repairStepDone = (int)val;
                if (_json.TryGetValue("windReleaseStepDone", out val)) windReleaseStepDone = (int)val;
            }

            static public implicit operator JsonValue(ArchiveData value)
            {
                return new JsonValue(value.toJson());
            }
            /// <summary>
            /// Builds a fresh struct and reads it from value.Object, so absent fields come back as
            /// 0.
            /// </summary>
            static public implicit operator ArchiveData(JsonValue value)
            {
                ArchiveData ret = new ArchiveData();
                ret.fromJson(value.Object);
                return ret;
            }
        }

        private class Archive : PersistentArchive<ArchiveData>
        {

        }

        /// <summary>
        /// Trigger hashes are computed once and shared by all instances. setTrigger sends each
        /// trigger to animator and, if it is assigned, also to animator2.
        /// </summary>
        [Serializable]
        public class AnimParams
        {
            public static readonly int unactiveIdleHash = Animator.StringToHash("unactive");
            public static readonly int activate1Hash = Animator.StringToHash("activate 1");
            public static readonly int activate2Hash = Animator.StringToHash("activate 2");
            public static readonly int activate3Hash = Animator.StringToHash("activate 3");
            public static readonly int releaseReady = Animator.StringToHash("release ready");
            public static readonly int release1 = Animator.StringToHash("release 1");
            public static readonly int release2 = Animator.StringToHash("release 2");
            public static readonly int release3 = Animator.StringToHash("release 3");
            public static readonly int release4 = Animator.StringToHash("release 4");
            public static readonly int released = Animator.StringToHash("released");

            public Animator animator;
            public Animator animator2;

            public void setTrigger(int _id)
            {
                animator.SetTrigger(_id);
                if (animator2)
                {
                    animator2.SetTrigger(_id);
                }
            }
        }

        /// <summary>
        /// Tells onInitFromContext which path Start took.
        /// </summary>
        protected enum InitContext
        {
            Scratch,
            Archive,
            SkipToComplete,
            SkipToNightmareDone,
        }

        /// <summary>
        /// Invalid is only the starting value, so the first goToSubjectState call to any other
        /// state always goes through.
        /// </summary>
        protected enum SubjectState
        {
            Invalid,
            ActiveNoPlayerInput,
            ActivePlayerInput,
            Inactive,
        }
        #endregion

        #region fields
        private readonly Archive archive = new Archive();

        public QuestProgressEvaluator skipToLeadingOnNightmareArea;
        public QuestProgressEvaluator skipToCompletelyDoneWithStone;
		[HeaderAttribute("LD")]
        public WindStoneTravel travelEntrance;

        /// <summary>
        /// Compared against repairStepCount and windReleaseStepCount by repaired and windReleased.
        /// These fields, not the archive, are the live state.
        /// </summary>
        protected int repairStepDone = 0;
        protected int windReleaseStepDone = 0;
        [Tooltip("the camera subject used when the wind is released by the ribbon fox to be visible on screen")]
        public BoxCameraSubject windReleaseCameraSubject;

        public int repairStepCount = 3;

        public int windReleaseStepCount = 3;

        public TwistReleaseSequenceTrigger twistReleaseTrigger;

		
		[HeaderAttribute("internal")]
		[FlattenAttribute]
        public AnimParams animParams;

		public FeedbackPlayer feedbackPlayer;

        private SubjectState subjectState = SubjectState.Invalid;
        #endregion

        #region virtuals
        abstract protected BranchId branchId { get;}
        #endregion

        #region IArchiveClient
        ZaltaTia.Seasons.BaseArchive IArchiveClient.archive
        {
            get { return this.archive;}
        }

        /// <summary>
        /// The offsets change only the stored values, not the fields. For example, with
        /// repairStepDone 1 and _repairStepDoneOffset 1, the archive stores 2 and the field stays
        /// 1.
        /// </summary>
        protected void writeArchive(int _repairStepDoneOffset = 0, int _windReleaseStepDoneOffset = 0)
        {
            archive.persistent.repairStepDone = repairStepDone + _repairStepDoneOffset;
            archive.persistent.windReleaseStepDone = windReleaseStepDone + _windReleaseStepDoneOffset;
        }

        private void readArchive()
        {
            repairStepDone = archive.persistent.repairStepDone;
            windReleaseStepDone = archive.persistent.windReleaseStepDone;
        }
        #endregion

        #region unity
        /// <summary>
        /// The trigger is switched off first, so only the contexts that enable it again leave it
        /// on. The checks are in priority order: complete, then nightmare area, then archive, then
        /// scratch.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            enableTwistReleaseTrigger(false);
            if (skipToCompletelyDoneWithStone.matchesCurrentSaveStrict)
            {
                onInitFromContext(InitContext.SkipToComplete);
            }
            else if (skipToLeadingOnNightmareArea.matchesCurrentSaveStrict)
            {
                onInitFromContext(InitContext.SkipToNightmareDone);
            }
            else if (archive.hasPersistent)
            {
                readArchive();
                onInitFromContext(InitContext.Archive);
            }
            else
            {
                onInitFromContext(InitContext.Scratch);
            }
        }
        #endregion

        #region init
        protected virtual void onInitFromContext(InitContext _context)
        {
            switch (_context)
            {
                case InitContext.Scratch:
                {
                    animParams.setTrigger(AnimParams.unactiveIdleHash);
                    travelEntrance.hide(true);
                }
                break;
                case InitContext.Archive:
                {
                    // An archived stone that is neither repaired nor released sets no animator
                    // trigger and leaves travelEntrance and the twist trigger as they are.
                    if (windReleased)
                    {
                        animParams.setTrigger(AnimParams.released);
                        skipToRepaired();
                        skipToWindReleased();
                        // As in the two skip contexts, a released stone restored from the archive
                        // shows travelEntrance.
                        travelEntrance.show(true);
                        enableTwistReleaseTrigger(false);
                    }
                    else if (repaired)
                    {
                        animParams.setTrigger(AnimParams.releaseReady);

                        enableTwistReleaseTrigger(true);
                    }
                }
                break;
                case InitContext.SkipToComplete:
                {
                    animParams.setTrigger(AnimParams.released);
                    skipToRepaired();
                    skipToWindReleased();
                    travelEntrance.show(true);
                }
                break;
                case InitContext.SkipToNightmareDone:
                {
                    animParams.setTrigger(AnimParams.released);
                    skipToRepaired();
                    skipToWindReleased();
                    travelEntrance.show(true);
                }
                break;
            }
        }

        /// <summary>
        /// The twist trigger is optional, but feedbackPlayer must be assigned. The pending
        /// activation feedback starts or stops together with the trigger's enabled state.
        /// </summary>
        protected void enableTwistReleaseTrigger(bool _enable)
        {
            if (twistReleaseTrigger)
            {
                // Flattens the trigger onto z 0 each time it is toggled.
                twistReleaseTrigger.transform.positionZ(0.0f);
                twistReleaseTrigger.enabled = _enable;
            }
            
            if (_enable)
            {
                feedbackPlayer.play(Feedback.bank.windstone.pendingActivation);
            }
            else
            {
                feedbackPlayer.stop(Feedback.bank.windstone.pendingActivation, false);
            }
        }
        #endregion

        #region repair
        public bool repaired { get { return repairStepDone >= repairStepCount; } }
        /// <summary>
        /// Released also needs repaired. With both counts at 3, a repairStepDone of 2 and a
        /// windReleaseStepDone of 3 still reads false.
        /// </summary>
        public bool windReleased { get { return repaired && windReleaseStepDone >= windReleaseStepCount; } }

        protected void skipToRepaired()
        {
            repairStepDone = repairStepCount;
        }
        /// <summary>
        /// Also turns off the twist trigger and its feedback. So a stone skipped to released cannot
        /// start a twist from the skip path alone.
        /// </summary>
        protected void skipToWindReleased()
        {
            skipToRepaired();

            windReleaseStepDone = windReleaseStepCount;
            enableTwistReleaseTrigger(false);
        }

        /// <summary>
        /// The base counts one step whatever _index is, until repaired. Each step saves, stops the
        /// interaction highlight and plays the activate animation for the new count.
        /// </summary>
        protected virtual void repairStep(int _index)
        {
            if (repaired)
            {
                return;
            }

            {
                ++repairStepDone;
                writeArchive();

				feedbackPlayer.stop(Feedback.bank.generic.highlightInteraction, false);
                
                // Only counts 1 to 3 have an activate trigger. Higher counts, when repairStepCount
                // is larger, play no activate animation.
                switch (repairStepDone)
                {
                    case 1:
                        animParams.setTrigger(AnimParams.activate1Hash);
                        break;
                    case 2:
                        animParams.setTrigger(AnimParams.activate2Hash);
                        break;
                    case 3:
                        animParams.setTrigger(AnimParams.activate3Hash);
                        break;
                }

                // On the step that reaches repairStepCount, a coroutine shows the stone, then
                // makes the twist available.
                if (repaired)
                {
                    StartCoroutine(showRepairedOnScreen());
                }
            };
        }

        /// <summary>
        /// Returns how many seconds the caller should wait for the camera blend in, or 0 when
        /// nothing is blended in. Asking for the current state does nothing and returns 0. Leaving
        /// ActiveNoPlayerInput first gives control back to the player, then the new state's entry
        /// runs.
        /// </summary>
        protected float goToSubjectState(SubjectState _state)
        {
            if (_state == subjectState)
            {
                return 0.0f;
            }

            SubjectState prev = subjectState;
            subjectState = _state;

            switch (prev)
            {
                case SubjectState.ActiveNoPlayerInput:
                    Manager.main.player.ai.giveControlBack();
                    break;
            }

            switch (subjectState)
            {
                case SubjectState.ActiveNoPlayerInput:
                    {
                        Manager.main.player.ai.beginControl(PlayerAI.Mode.WaitWithLimitedControls);

                        // The subject is registered only when it is not already the main camera
                        // subject. Otherwise no blend wait is returned.
                        if (windReleaseCameraSubject && !Manager.camera.isMain(windReleaseCameraSubject))
                        {
                            Manager.camera.register(windReleaseCameraSubject, true, windReleaseCameraSubject.inDuration);
                            return windReleaseCameraSubject.inDuration;
                        }
                    }
                    break;

                case SubjectState.ActivePlayerInput:
                    {
                        if (windReleaseCameraSubject && !Manager.camera.isMain(windReleaseCameraSubject))
                        {
                            Manager.camera.register(windReleaseCameraSubject, true, windReleaseCameraSubject.inDuration);
                            return windReleaseCameraSubject.inDuration;
                        }
                    }
                    break;

                // Unregisters the subject with its out blend. The state is recorded even when no
                // subject is assigned.
                case SubjectState.Inactive:
                    {
                        if (windReleaseCameraSubject)
                        {
                            Manager.camera.unregister(windReleaseCameraSubject, windReleaseCameraSubject.outDuration);
                        }
                    }
                    break;
            }

            return 0.0f;

        }

        /// <summary>
        /// Takes control, waits for the camera blend returned by goToSubjectState, plays release
        /// ready and holds it for one second. Then it gives control back and enables the twist
        /// trigger.
        /// </summary>
        private IEnumerator showRepairedOnScreen()
        {
            yield return Wait.forSeconds(goToSubjectState(SubjectState.ActiveNoPlayerInput));

            animParams.setTrigger(AnimParams.releaseReady);
            yield return Wait.forSeconds(1.0f);

            goToSubjectState(SubjectState.Inactive);
            enableTwistReleaseTrigger(true);

        }
        #endregion

        #region wind release
        /// <summary>
        /// Reached through doReleaseStep during a twist, and only between repaired and released.
        /// Counts 1 to 4 each fire a release animation; higher counts fire none. This method does
        /// not call writeArchive.
        /// </summary>
        protected virtual void unlockWindTravelStep()
        {
            if (!repaired) 
            { 
                return;
            }

            if (windReleased)
            {
                return;
            }

            ++windReleaseStepDone;
            switch (windReleaseStepDone)
            {
                case 1:
                    {
                        animParams.setTrigger(AnimParams.release1);
                    }
                    break;
                case 2:
                    {
                        animParams.setTrigger(AnimParams.release2);
                    }
                    break;
                case 3:
                    {
                        animParams.setTrigger(AnimParams.release3);
                    }
                    break;
                case 4:
                    {
                        animParams.setTrigger(AnimParams.release4);
                    }
                    break;
            }
        }

        /// <summary>
        /// The travel entrance is shown and the released animation is played before any dialog.
        /// </summary>
        private IEnumerator doWindReleaseSequence()
        {
            feedbackPlayer.stop(Feedback.bank.generic.highlightInteraction, false);
            animParams.setTrigger(AnimParams.released);
            travelEntrance.show(false);
            if (Dialog.bank)
            {
                // Read before setCompleted so the count excludes this stone. For example, with two
                // wind branches completed earlier, releases[2] is played.
                int windCount = GameSave.current.countCompleted(Quest.BranchWind, 0);

                GameSave.current.setCompleted(Quest.BranchWind, branchId, -1, true);
                Dialog[] releaseDialogs = Dialog.bank.windstone.releases;
                // With no dialog bank, no matching entry or a null dialog, the subject is set
                // inactive and the player keeps control.
                if (!releaseDialogs.isNullOrEmpty() && windCount < releaseDialogs.Length)
                {
                    Dialog dialog = releaseDialogs[windCount];

                    // Control is taken, the dialog starts after one second, and the coroutine
                    // checks each frame until the dialog stops playing.
                    if (dialog)
                    {
                        goToSubjectState(SubjectState.ActiveNoPlayerInput);
                        yield return Wait.forSeconds(1.0f);
                        Manager.audio.dialog.play(dialog);
                        while (Manager.audio.dialog.isPlaying)
                        {
                            yield return Wait.forNextFrame;
                        }
                    }
                }
            }
            // Reached on every path through the sequence, so it ends with control given back and
            // the camera subject removed.
            goToSubjectState(SubjectState.Inactive);
        }

        #endregion

        #region cheats
        /// <summary>
        /// Runs the subclass unlock only in play mode. The base cheatUnlockImpl does nothing.
        /// </summary>
        private void cheatUnlock()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            this.cheatUnlockImpl();
        }

        virtual protected void cheatUnlockImpl()
        {
        }

        /// <summary>
        /// A DebugCheatEvent calls cheatUnlockImpl directly, without the play mode check.
        /// </summary>
        void IEventListener<DebugCheatEvent>.onEvent(DebugCheatEvent _data)
        {
            this.cheatUnlockImpl();
        }
        #endregion

        #region ITwistReleasable
        /// <summary>
        /// Brings in the release camera subject while the player keeps control.
        /// </summary>
        void ITwistReleasable.startTwist()
        {
            goToSubjectState(SubjectState.ActivePlayerInput);
        }
        /// <summary>
        /// A released stone disables the trigger and runs the release sequence. Otherwise the
        /// subject goes inactive, so an unfinished twist can be tried again.
        /// </summary>
        void ITwistReleasable.endTwist()
        {
            if (this.windReleased)
            {
                enableTwistReleaseTrigger(false);
                StartCoroutine(doWindReleaseSequence());
            }
            else
            {
                goToSubjectState(SubjectState.Inactive);
            }
        }
        void ITwistReleasable.doReleaseStep()
        {
            this.unlockWindTravelStep();
        }

        /// <summary>
        /// Tells the twist system to stop as soon as the last release step has been counted.
        /// </summary>
        bool ITwistReleasable.shouldEndTwist { get { return this.windReleased; } }
        TwistReleasableMode ITwistReleasable.mode { get { return TwistReleasableMode.Activation; } }
        #endregion
    }
}
