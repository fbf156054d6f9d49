/*
 * Tracks the current season and changes it either instantly or through a timed transition driven
 * from Update. setSeason starts a transition, which plays a feedback for the season being left and
 * notifies start listeners. updateTransitioning then counts the time down, raises lerp from 0 to 1
 * and notifies end listeners. from and to hold the pair in transition and are folded back onto
 * season when it ends. setSeasonInstant and setLaunchSeason skip the timer.
 */
using System.Collections.Generic;
using ZaltaTia;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SeasonsManager : BaseManager
    {
        /// <summary>
        /// During a transition this already holds the destination, while from still holds the old
        /// season.
        /// </summary>
        public Season season { get; private set; }

        protected override void initInternal()
        {
            Manager.seasons = this;

            // Outside play mode the launch data is not read, so season keeps its current value.
            if (Application.isPlaying)
            {
                season = Manager.main.launchData.startSeason;
            }

            // Starts with no pending transition: from and to both equal season.
            to = from = season;
        }

        protected override void Update()
        {
            dummy_Update();
            updateTransitioning();
        }

        //
        // editorSeasonInstantChange
        //

        private readonly List<IEditorSeasonInstantChangeListener> onEditorSeasonInstantChange = new List<IEditorSeasonInstantChangeListener>();

        public void register(IEditorSeasonInstantChangeListener _editorSeasonInstantChangeListener) { }

        public void unregister(IEditorSeasonInstantChangeListener _editorSeasonInstantChangeListener) { }

        private void onEditorSeasonInstantChangeCallback(Season _season)
        {
            if (onEditorSeasonInstantChange.isNullOrEmpty())
            {
                return;
            }

            for (int i = 0; i < onEditorSeasonInstantChange.Count; i++)
            {
                IEditorSeasonInstantChangeListener editorSeasonInstantChangeListener = onEditorSeasonInstantChange[i];
                editorSeasonInstantChangeListener.onEditorSeasonInstantChange(_season);
            }
        }

        //
        // seasonInstantChange
        //

        private readonly List<ISeasonInstantChangeListener> onSeasonInstantChange = new List<ISeasonInstantChangeListener>();

        public void register(ISeasonInstantChangeListener _seasonInstantChangeListener)
        {
            onSeasonInstantChange.addOnce(_seasonInstantChangeListener);
        }

        public void unregister(ISeasonInstantChangeListener _seasonInstantChangeListener)
        {
            onSeasonInstantChange.Remove(_seasonInstantChangeListener);
        }

        private void onSeasonInstantChangeCallback(Season _season)
        {
            if (onSeasonInstantChange.isNullOrEmpty())
            {
                return;
            }

            // The loop indexes the live list, so a listener that registers or unregisters during
            // the call shifts Count and indices for the rest of the loop.
            for (int i = 0; i < onSeasonInstantChange.Count; i++)
            {
                ISeasonInstantChangeListener seasonInstantChangeListener = onSeasonInstantChange[i];
                seasonInstantChangeListener.onSeasonInstantChange(_season);
            }
        }

        //
        // onSeasonTransitionStart
        //

        private readonly List<ISeasonTransitionStartListener> onSeasonTransitionStart = new List<ISeasonTransitionStartListener>();

        public void register(ISeasonTransitionStartListener _seasonTransitionStartListener)
        {
            onSeasonTransitionStart.addOnce(_seasonTransitionStartListener);
        }

        public void unregister(ISeasonTransitionStartListener _seasonTransitionStartListener)
        {
            onSeasonTransitionStart.Remove(_seasonTransitionStartListener);
        }

        private void onSeasonTransitionStartCallback(Season _seasonFrom, Season _seasonTo)
        {
            if (onSeasonTransitionStart.isNullOrEmpty())
            {
                return;
            }

            for (int i = 0; i < onSeasonTransitionStart.Count; i++)
            {
                ISeasonTransitionStartListener seasonTransitionStartListener = onSeasonTransitionStart[i];
                seasonTransitionStartListener.onSeasonTransitionStart(_seasonFrom, _seasonTo);
            }
        }

        //
        // onSeasonTransitionEnd
        //

        private readonly List<ISeasonTransitionEndListener> onSeasonTransitionEnd = new List<ISeasonTransitionEndListener>();

        public void register(ISeasonTransitionEndListener _seasonTransitionEndListener)
        {
            onSeasonTransitionEnd.addOnce(_seasonTransitionEndListener);
        }

        public void unregister(ISeasonTransitionEndListener _seasonTransitionEndListener)
        {
            onSeasonTransitionEnd.Remove(_seasonTransitionEndListener);
        }

        private void onSeasonTransitionEndCallback(Season _seasonFrom, Season _seasonTo)
        {
            if (onSeasonTransitionEnd.isNullOrEmpty())
            {
                return;
            }

            for (int i = 0; i < onSeasonTransitionEnd.Count; i++)
            {
                ISeasonTransitionEndListener seasonTransitionEndListener = onSeasonTransitionEnd[i];
                seasonTransitionEndListener.onSeasonTransitionEnd(_seasonFrom, _seasonTo);
            }
        }

        public void setSeason(Season _target, [NotNull] FeedbackPlayer _feedbackPlayer)
        {
            // A request made while already in the target season or during a transition is dropped,
            // not queued.
            if (season == _target
              || isTransitioning)
            {
                return;
            }

            // Saved because season is overwritten next, and the transition still needs the old
            // value as its from.
            Season seasonPastToTransitionStart = season;

            season = _target;
            // updateTransitioning adds time only when no transition is running, so this value
            // starts growing after the transition ends.
            timeInSeason = 0;

            startTransitioning(seasonPastToTransitionStart, season, _feedbackPlayer);
        }

        public void setSeasonInstant(Season _target)
        {
            // There is no equality or transition check here, and from and to are left alone, so a
            // running transition still ends with both folded onto the new season.
            season = _target;
            timeInSeason = 0;

            onSeasonInstantChangeCallback(season);
        }

        public void setLaunchSeason(Season _target)
        {
            // A running transition is cut short: lerp jumps to 1, and end listeners receive the
            // old from and to before the new pair is set.
            if (isTransitioning)
            {
                isTransitioning = false;
                transitionTimeLeft = 0f;
                lerp = 1f;

                onSeasonTransitionEndCallback(from, to);
            }

            // Once any running transition has been cut, nothing more happens if the season is
            // unchanged.
            if (season == _target)
            {
                return;
            }

            from = season;
            to = _target;

            season = _target;
            timeInSeason = 0;

            // Start and end fire back to back with no timer, then the instant-change listeners
            // run; isTransitioning stays false throughout.
            onSeasonTransitionStartCallback(from, to);
            onSeasonTransitionEndCallback(from, to);

            onSeasonInstantChangeCallback(season);
        }

        //
        // transition
        //

        public float defaultTransitionTime = 1f;

        /// <summary>
        /// Seconds spent in the current season outside transitions; each season change resets it.
        /// </summary>
        public float timeInSeason { get; private set; }

        public bool isTransitioning { get; private set; }

        public Season from { get; private set; }

        public Season to { get; private set; }

        public float transitionTime { get; private set; }

        public float transitionTimeLeft { get; private set; }

        /// <summary>
        /// Transition progress: 0 at start and 1 once finished.
        /// </summary>
        public float lerp { get; private set; }

        /// <summary>
        /// Only transitions started through setSeason add to this; instant and launch changes do
        /// not.
        /// </summary>
        public int transitionCount { get; private set; }

        /// <summary>
        /// The season that was left on the latest transition into Winter; only startTransitioning
        /// sets it.
        /// </summary>
        public Season lastSeasonBeforeWinterTransition { get; private set; }

        private void startTransitioning(Season _from, Season _to, [NotNull] FeedbackPlayer _feedbackPlayer)
        {
            isTransitioning = true;
            from = _from;
            to = _to;

            // The duration is read from defaultTransitionTime each time, so changing that field
            // affects only later transitions.
            transitionTime = defaultTransitionTime;
            transitionTimeLeft = transitionTime;
            lerp = 0;

            transitionCount += 1;

            if (_to == Season.Winter)
            {
                lastSeasonBeforeWinterTransition = _from;
            }

            // Feedback is chosen by the season being left, not the one entered; any Season value
            // outside these four cases plays nothing.
            switch (_from)
            {
                case Season.Autumn:
                    _feedbackPlayer.play(Feedback.bank.transition.fromAutumn);
                    break;

                case Season.Spring:
                    _feedbackPlayer.play(Feedback.bank.transition.fromSpring);
                    break;

                case Season.Summer:
                    _feedbackPlayer.play(Feedback.bank.transition.fromSummer);
                    break;

                case Season.Winter:
                    _feedbackPlayer.play(Feedback.bank.transition.fromWinter);
                    break;
            }

            // Start listeners run only after from and to have been set above.
            onSeasonTransitionStartCallback(from, to);
        }

        private void updateTransitioning()
        {
            if (!isTransitioning)
            {
                timeInSeason += Time.deltaTime;
                return;
            }

            // Time left can drop below zero on the last frame; the end branch clamps it back to 0.
            transitionTimeLeft -= Time.deltaTime;

            if (transitionTimeLeft > 0f)
            {
                // With transitionTime 1 and 0.25 left, lerp is 0.75. A zero transitionTime never
                // reaches this division, because the time left is already 0 or below.
                lerp = 1f - (transitionTimeLeft / transitionTime);
                return;
            }

            // When time runs out, the state is snapped to its end values before the end listeners
            // run.
            isTransitioning = false;
            transitionTimeLeft = 0f;
            lerp = 1f;

            onSeasonTransitionEndCallback(from, to);

            // This runs only after the end callback, so listeners still receive the old pair;
            // folding onto season also covers a setSeasonInstant made during the transition.
            from = to = season;
        }
    }
}
