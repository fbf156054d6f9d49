/*
 * Plays a dialog through the audio manager's dialog player the first time a trigger event passes
 * its checks. A persistent archive holds a flag recording that the trigger was used, and it is
 * reached through the IArchiveClient interface.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class PlayDialogOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>, IArchiveClient
    {
        class Archive : PersistentArchive<bool> { }
        private readonly Archive archive  = new Archive();
        BaseArchive IArchiveClient.archive
        {
            get { return archive; }
        }
        [Tooltip("the progress at which the dialog becomes available when the player enter the trigger")]
        public QuestProgressEvaluator progressEvaluator;
        [Tooltip("the progress at which the trigger will not be triggered. Usefull if we use skip to (avoid playing lots of levels)")]
        public QuestProgressEvaluator skipTrigger;
        [Dialog]
        [Asset]
        public Dialog dialog;
        [Tooltip("is a dialog is already playing, will stack this one and play it right after")]
        public bool stack = true;
        [Tooltip("play only the first item of the dialog, the other should be triggered via triggers")]
        public bool oneStepAtATime;
        [Tooltip("Quest to trigger when the dialog plays")]
        public QuestTrigger questTrigger;

        /// <summary>
        /// A missing dialog, a disabled component or an unmet progress condition returns before the
        /// archive is touched, so a later trigger can still play.
        /// </summary>
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (!dialog)
                return;

            if (!enabled)
                return;

            if (progressEvaluator.targetProgress && !progressEvaluator.matchesCurrentSave)
                return;

            if (archive.persistent)
                return;

            // The flag is set before the skip test, so a trigger skipped by skipTrigger is used up
            // and will never play afterwards.
            archive.persistent = true;

            if (skipTrigger.matchesCurrentSaveStrict)
                return;

            if (questTrigger)
                questTrigger.scriptTrigger();

            // Passes oneStepAtATime and stack along with two fixed false arguments.
            Manager.audio.dialog.play(dialog, oneStepAtATime, false, stack, false);
        }
    }
}
