using UnityEngine;
using System;
using System.Collections;
using Swing;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Plays a cutscene the first time something enters the trigger. It archives the played state
    /// so later loads skip it instead.
    /// </summary>
    public abstract class CutsceneOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>, IArchiveClient
    {
        [Serializable]
        public struct MoveToTarget
        {
            public Transform target;
            public bool giveControlBackOnMoveDone;
        }
        [Tooltip("If used, will only trigger a cutscene if the progress is valid")]
        public QuestProgressEvaluator progressEvaluator;
        [Tooltip("If used, will skip a cutscene based on the evaluator")]
        public QuestProgressEvaluator skipProgressEvaluator;
        [Tooltip("If true, will manipulate the player to make it enter the cutscene with a scripted move to target")]
        public bool useMoveToTarget;
        [DependsOn("useMoveToTarget")]
        public MoveToTarget moveToTarget;
        [Tooltip("If true, will include the completion of a quest when the trigger is first activated")]
        public bool useQuest;
        [DependsOn("useQuest")]
        public QuestId quest;
        [Interface(typeof(ICutscene), ObjectRefType.SceneObject)]
        public MonoBehaviour m_cutscene;
        private ICutscene cutscene { get { return (ICutscene)m_cutscene; } }
        public bool useCutsceneSkip;
        [DependsOn("useCutsceneSkip")]
        [Interface(typeof(ICutscene), ObjectRefType.SceneObject)]
        public MonoBehaviour m_cutsceneSkip;
        [DependsOn("useCutsceneSkip")]
        public CutsceneSkipHelper skipHelper;
        public bool callSkipCutsceneAfterPlay;
        private ICutscene cutsceneSkip { get { return (ICutscene)m_cutsceneSkip; } }
        private readonly Archive archive = new Archive ();
        private bool played;

        #region IArchiveClient Implementation

        BaseArchive IArchiveClient.archive { get { return archive; } }
        #endregion
        #region Internal
        #region IEventListener ImplementatioN
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            // Only enter events count.
            if (_data.state != TriggerData.State.Enter) return;

            // The progress gate applies only when the evaluator has a target progress.
            if (progressEvaluator.targetProgress)
            {
                if (!progressEvaluator.matchesCurrentSave) return;
            }

            // Checked before the played test, so an unplayed trigger whose progress already
            // matches is skipped rather than played. played is set first so this runs once.
            if (!played && skipProgressEvaluator.matchesCurrentSaveStrict)
            {
                played = true;
                skipCutscene();
                return;
            }
            
            if (played)
            {
                return;
            }

            // Marked played before the move starts, so another enter during the scripted move does
            // nothing.
            played = true;

            if (useMoveToTarget)
            {
                var player = Manager.main.player;
                MoveToTargetEvent _event = new MoveToTargetEvent() { sender = this, target = moveToTarget.target, giveControlBackOnMoveDone = moveToTarget.giveControlBackOnMoveDone, moveDoneCallback = onMoveToTargetDone };
                player.gameObject.sendEvent(_event);
            }
            else
            {
                playCutscene();
            }
        }
        #endregion

        private void onMoveToTargetDone()
        {
            playCutscene();
        }
        protected override void Start()
        {
            base.Start();
            initState();
        }
        /// <summary>
        /// Played comes from the archive or the skip evaluator. If the quest is not completed in
        /// the save, the state is reset so the cutscene plays again.
        /// </summary>
        void initState()
        {
            played = archive.persistent || skipProgressEvaluator.matchesCurrentSaveStrict;
            if(played && useQuest && !GameSave.current.isCompleted(quest))
            {
                archive.persistent = false;
                played = false;
            }
            if(played)
            {
                skipCutscene();
            }
        }
        /// <summary>
        /// The nearest checkpoint in the player's region is validated only when the player is near
        /// it.
        /// </summary>
        void playCutscene ()
        {
            cutscene.play();
            var position2d = Manager.main.player.transform.position2d();
            var checkpoint = CheckpointManager.getNearestCheckpoint (position2d, Manager.main.playerRegionId);
            if (checkpoint && checkpoint.nearPos (position2d))
            {
                checkpoint.validate (Checkpoint.FacingMode.PlayerFacing);
            }
            StartCoroutine (actionAfterPlay ());
        }
        /// <summary>
        /// The dedicated skip cutscene wins over skipHelper. If both are unset, nothing happens.
        /// </summary>
        void skipCutscene()
        {
            if (useCutsceneSkip)
            {
                if (cutsceneSkip != null)
                {
                    cutsceneSkip.play();
                } 
                else if(skipHelper != null)
                {
                    skipHelper.skip();
                }
            }
            else
            {
                cutscene.skip();
            }
        }
        /// <summary>
        /// Saving waits for playback to end, and is done only when still in game, so an interrupted
        /// run is not archived as played.
        /// </summary>
        IEnumerator actionAfterPlay()
        {
            while (cutscene.isPlaying)
            {
                yield return Wait.forNextFrame;
            }
            if (Manager.main.isInGame)
            {
                archive.persistent = true;
                if (useQuest) QuestManager.setCompleted(quest, true);
            }
            if(callSkipCutsceneAfterPlay)
            {
                skipCutscene();
            }
        }
        class Archive : PersistentArchive<bool>
        {
        }
        #endregion
    }
}
