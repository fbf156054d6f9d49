using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Swing;
using InControl;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Keeps cutscenes by id and the list currently playing. Each frame it prunes finished ones,
    /// runs hold-to-skip, applies the scroll axis as playback speed, and fades back in from a stuck
    /// black screen.
    /// </summary>
    public abstract class CutsceneManager : BaseManager
    {
        /// <summary>
        /// The same 1.5 s is both the skip input cooldown and how long a black screen is held
        /// before fading in.
        /// </summary>
        private const float inputCoolDownTime = 1.5f;
        #region Fields
        public UICutsceneSkipNotification skipNotificationUI;
        public float pressTimeToSkip = 1.5f;

        /// <summary>
        /// Static, so the map is shared by every manager instance. register replaces an existing id
        /// instead of throwing, so the last one registered wins.
        /// </summary>
        static readonly Dictionary<CutsceneId, ICutscene> cutsceneByIdentifier = new Dictionary<CutsceneId, ICutscene>();
        readonly List<ICutscene> playingCutscenes = new List<ICutscene>();
        readonly List<ICutscene> cutsceneToRemove = new List<ICutscene>();
        readonly List<ICutscene> cutsceneToSkip = new List<ICutscene>();

        private float timeSpentInTotalBlackScreen;
        private float timeSkipPress;
        private bool skippingInProgress;
        private bool anySkipableCutscene;
        private float inputCooldown;
        #endregion
        #region  Methods
        #region BaseManager
        protected override void initInternal()
        {
            Manager.cutscene = this;
        }
        protected override void Start()
        {
            base.Start();
            resetSkipNotification();
        }
        #endregion
        public static ICutscene getCutscene(CutsceneId _id)
        {
            ICutscene cutscene;
            if(cutsceneByIdentifier.TryGetValue(_id, out cutscene)) return cutscene;
            return null;
        }
        public void register(CutsceneIdentifier _identifier)
        {
            var key = _identifier.id;

            if (cutsceneByIdentifier.ContainsKey(key))
            {
                cutsceneByIdentifier[key] = _identifier.cutscene;
            }
            else
            {
                cutsceneByIdentifier.Add(key, _identifier.cutscene);
            }
        }
        public void unregister(CutsceneIdentifier _identifier)
        {
            cutsceneByIdentifier.Remove(_identifier.id);
        }
        public void registerCutscenePlay(ICutscene _cutscene)
        {
            playingCutscenes.addOnce(_cutscene);
        }
        public void unregisterCutscenePlay(ICutscene _cutscene)
        {
            playingCutscenes.Remove(_cutscene);
        }
        /// <summary>
        /// Fades in when the screen has been fully black for more than 1.5 s while in game and
        /// unpaused, no cutscene plays, and the player is idle without AI control. Any failed
        /// condition restarts the timer.
        /// </summary>
        void checkFadeIn()
        {
            GameMain main = Manager.main;
            var ui = Manager.ui;
            var player = Manager.main.player;
            bool conditions = !main.isPaused && main.isInGame && !ui.loadingScreen.isVisible && player
                 && ui && ui.fade.fadeOpaque && !ui.fade.fading && playingCutscenes.isNullOrEmpty ()
                 && player.isIdle () && !player.ai.isInControl;
            if (conditions)
            {
                timeSpentInTotalBlackScreen += Time.deltaTime;
                if (timeSpentInTotalBlackScreen > inputCoolDownTime)
                {
                    Manager.ui.fade.fadeIn(1f);
                }
            }
            else
            {
                timeSpentInTotalBlackScreen = 0;
            }
        }
        /// <summary>
        /// Entries are collected first and removed afterwards, because removing from a List while
        /// iterating it throws.
        /// </summary>
        void updatePlayingCutscenesList()
        {
            if (playingCutscenes.isNullOrEmpty()) return;

            foreach(var cutscene in playingCutscenes)
            {
                if(cutscene == null || !cutscene.isPlaying)
                {
                    cutsceneToRemove.Add(cutscene);
                }
            }
            if (cutsceneToRemove.isNullOrEmpty()) return;

            foreach (var cutscene in cutsceneToRemove)
            {
                playingCutscenes.Remove(cutscene);
            }
            cutsceneToRemove.Clear();
        }

        void updatePlaybackSpeedFactor()
        {
            if (playingCutscenes.isNullOrEmpty())
            {
                return;
            }

            float input = InputManager.inCutsceneActions.scroll.Y;
            // A scroll value within 0.1 of zero counts as 0. Example: 0.05 gives 0, while 0.6
            // stays 0.6.
            float speed = input.approx(0, 0.1f) ? 0f : input;
            foreach (var cutscene in playingCutscenes)
            {
                cutscene.setPlaybackSpeedFactor(speed);
            }
        }
        void updateSkip()
        {
            // While a skip runs or nothing plays, the cooldown is held full so a press carried
            // over cannot count.
            if (skippingInProgress || playingCutscenes.isNullOrEmpty())
            {
                inputCooldown = inputCoolDownTime;
                resetSkipNotification();
                return;
            }            

            bool previousValue = anySkipableCutscene;
            anySkipableCutscene = false;
            foreach(ICutscene cutscene in playingCutscenes)
            {
                if (cutscene.isSkipable())
                {
                    anySkipableCutscene = true;
                    break;
                }
            }

            // A change in whether anything is skippable restarts the cooldown.
            if(previousValue != anySkipableCutscene)
            {
                inputCooldown = inputCoolDownTime;
            }

            if (!anySkipableCutscene){
                
                resetSkipNotification();

                return;
            }

            bool isPressing = InputManager.inCutsceneActions.skip.IsPressed;

            // Any release, or the cooldown, resets the hold time, so the button must be held
            // continuously. Example: with both at 1.5 s, the earliest skip is about 3 s after a
            // skippable cutscene starts.
            if (!isPressing || inputCooldown > 0f)
            {
                inputCooldown -= Time.deltaTime;
                resetSkipNotification();

                return;
            }
            
            timeSkipPress += Time.deltaTime;
            skipNotificationUI.progress = Mathf.Clamp01 (timeSkipPress / pressTimeToSkip);

            if (timeSkipPress >= pressTimeToSkip)
            {
                // The coroutine sets skippingInProgress before its first yield, so the next Update
                // cannot start a second sequence.
                StartCoroutine (doSkipCutsceneSequence ());
            }            
        }
        IEnumerator doSkipCutsceneSequence()
        {
            resetSkipNotification();
            skippingInProgress = true;

            // The 0.2 s fade out lets the cut happen behind black. The fade stays locked until the
            // skips are done.
            var fadeOut = Manager.ui.fade.fadeOut(0.2f);            
            yield return fadeOut;

            Manager.ui.fade.locked = true;
            // Skippable cutscenes are copied out first, because playingCutscenes is modified in
            // the next loop. Each skip is guarded so one failure does not stop the rest.
            foreach (ICutscene cutscene in playingCutscenes)
            {
                if (cutscene.isSkipable()) cutsceneToSkip.Add(cutscene);
            }

            foreach (ICutscene cutscene in cutsceneToSkip)
            {
                playingCutscenes.Remove(cutscene);
                try
                {
                    cutscene.skip();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
            cutsceneToSkip.Clear();

            Manager.audio.dialog.skipSkippable();

            yield return Wait.forNextFrame;

            Manager.ui.fade.locked = false;
            skippingInProgress = false;

            // Fades in only after 1 s and any loading screen, and only if the screen is still
            // opaque and no fade runs.
            yield return Wait.forSeconds(1f);

            while (Manager.ui.loadingScreen.isVisible)
            {
                yield return Wait.forNextFrame;
            }

            if (Manager.ui.fade.fadeOpaque && !Manager.ui.fade.fading)
            {
                Manager.ui.fade.fadeIn(0.2f);
            }
        }
        void resetSkipNotification()
        {
            timeSkipPress = 0;
            if(skipNotificationUI.progress > 0)
            {
                skipNotificationUI.progress = 0;
            }
        }
        #region Controls
        
        public void stopAll()
        {
            foreach(var cutscene in playingCutscenes)
            {
                if(cutscene != null)
                {
                    cutscene.stop();
                }
            }
        }
        public void pause()
        {
            foreach (var cutscene in playingCutscenes)
            {
                if (cutscene != null)
                {
                    cutscene.pause();
                }
            }
        }
        public void unpause()
        {
            foreach (var cutscene in playingCutscenes)
            {
                if (cutscene != null)
                {
                    cutscene.unpause();
                }
            }
        }
        #endregion
        #endregion

        #region Events
        #region MonoBehaviour
        protected override void Update()
        {
            base.Update();
            updatePlayingCutscenesList();
            updateSkip();
            updatePlaybackSpeedFactor();
            checkFadeIn();
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Counts only entries that are still a MonoBehaviour and playing; destroyed ones are
        /// ignored until pruned.
        /// </summary>
        public bool isPlayingCutscene
        {
            get
            {
                foreach(var cutscene in playingCutscenes)
                {
                    MonoBehaviour mono = cutscene as MonoBehaviour;
                    if (mono && cutscene.isPlaying) return true;
                }
                return false;
            }
        }
        #endregion
    }
}
