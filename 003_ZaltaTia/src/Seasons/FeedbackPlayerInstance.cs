/*
 * Keeps the feedback instances started for one owner and its emitter container, and decides for
 * each conditional feedback whether it may play. tryPlay runs each conditional feedback of a
 * controller through shouldDiscard and passes the rest to createAndPlay. createAndPlay creates an
 * instance, adds it to the instance list and, in Once trigger mode, to the triggered-once list.
 * update must be called regularly so that instances that stopped playing get onDone and leave the
 * list. After a ConditionChangesTrack play, updatePlayStopOnCondition re-checks conditions to stop
 * instances that now fail and start feedbacks that now pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public class FeedbackPlayerInstance
    {
        private enum DiscardMode
        {
            FromPlaying,
            FromStopping,
        }

        /// <summary>
        /// Static scratch list, so it is shared by every player. update fills it with finished
        /// instances so that instances is not changed while it is being enumerated, and clears it
        /// again before returning.
        /// </summary>
        private static readonly List<FeedbackInstance> instanceListHelper = new List<FeedbackInstance>();
        /// <summary>
        /// Set by tryPlay only in ConditionChangesTrack mode and null otherwise; null makes
        /// updatePlayStopOnCondition return at once.
        /// </summary>
        private FeedbackController trackConditionChangeController;
        private readonly List<FeedbackInstance> instances = new List<FeedbackInstance>();
        /// <summary>
        /// Only clear() empties this list; update never does, even after a Once instance is
        /// removed, so a Once feedback cannot play again until clear() runs.
        /// </summary>
        private readonly List<FeedbackController.ConditionalFeedback> triggeredOnceConditionalFeedbacks = new List<FeedbackController.ConditionalFeedback>();

        public IFeedbackShapeEmitterContainer emitters
        {
            get;
            private set;
        }

        public BaseMonoBehaviour owner
        {
            get;
            private set;
        }

        public IGameMaterialSolver gameMaterialSolver
        {
            get;
            private set;
        }

        public FeedbackPlayerInstance(IFeedbackShapeEmitterContainer _emitters, IGameMaterialSolver _gameMaterialSolver, BaseMonoBehaviour _owner)
        {
            emitters          = _emitters;
            gameMaterialSolver   = _gameMaterialSolver;
            owner = _owner;
        }

        /// <summary>
        /// Used for the OneAtATime trigger mode: true while any instance of this exact conditional
        /// feedback still reports playing.
        /// </summary>
        private bool isPlaying(FeedbackController.ConditionalFeedback _conditionalFeedback)
        {
            foreach (FeedbackInstance instance in instances)
            {
                if (instance.isPlaying() && instance.conditionalFeedback == _conditionalFeedback)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Used for the OnePerFrame trigger mode with the current frame count; the frame test
        /// itself is left to each matching instance.
        /// </summary>
        private bool isPlayingSinceFrame(FeedbackController.ConditionalFeedback _conditionalFeedback, int _framecount)
        {
            foreach (FeedbackInstance instance in instances)
            {
                if (instance.conditionalFeedback == _conditionalFeedback && instance.isPlayingSinceFrame(_framecount))
                    return true;
            }

            return false;
        }

        public bool isPlaying()
        {
            foreach (FeedbackInstance instance in instances)
            {
                if (instance.isPlaying())
                    return true;
            }

            return false;
        }

        public void relinkEmitters()
        {
            foreach (var instance in instances)
            {
                instance.relinkEmitters();
            }
        }

        /// <summary>
        /// Returns the highest emitter speed, starting from 0, so an empty container or only
        /// negative speeds give 0; speeds 0.01 and 0.05 give 0.05.
        /// </summary>
        private float getEmitterSpeed()
        {
            float maxSpeed = 0f;
            for (int i = 0; i < emitters.count; i++)
            {
                var emitter = emitters.emitter(i);
                if (maxSpeed < emitter.speed)
                    maxSpeed = emitter.speed;
            }
            return maxSpeed;
        }

        /// <summary>
        /// Finished instances stay in the list until update removes them, but they fail isPlaying
        /// here, so only live ones count.
        /// </summary>
        public bool isPlaying(FeedbackController _feedbackController)
        {
            foreach (FeedbackInstance instance in instances)
            {
                if (instance.feedbackController != _feedbackController)
                    continue;

                if (instance.isPlaying())
                    return true;
            }

            return false;
        }

        public bool isPlayingAnyBackgroundMusic()
        {
            foreach (var instance in instances)
            {
                if (instance.isPlaying() && instance.feedbackController.hasAnyBackgroundMusic)
                    return true;                    
            }

            return false;
        }

        /// <summary>
        /// Stops every instance whose controller has background music without the instant flag,
        /// whether or not it is still playing.
        /// </summary>
        public void stopBackgroundMusicPlay()
        {
            foreach (var instance in instances)
            {
                if (instance.feedbackController.hasAnyBackgroundMusic)
                    instance.stop(false);
            }
        }

        /// <summary>
        /// Only changes instances already in the list; instances created later for the same
        /// controller are not attenuated by this call.
        /// </summary>
        public void attenuate(FeedbackController _feedbackController, float _attenuation)
        {
            foreach (FeedbackInstance instance in instances)
            {
                if (instance.feedbackController != _feedbackController)
                    continue;

                instance.attenuation = _attenuation;
            }
        }

        /// <summary>
        /// Written by tryPlay after the moving-emitter check; createAndPlay hands it to every new
        /// instance and updatePlayStopOnCondition reads it.
        /// </summary>
        public FeedbackPlayMode playMode { get; private set; }

        /// <summary>
        /// Returns true when at least one conditional feedback was started, false when all were
        /// discarded or the emitters are too slow.
        /// </summary>
        public bool tryPlay(FeedbackController _feedbackController, FeedbackPlayMode _mode = FeedbackPlayMode.Default, FeedbackCustomEmitterContext _customEmitterContext = null)
        {
            var atLeastOneFeedbackPlayed = false;

            if (_feedbackController.emitOnlyOnMovingEmitters)
            {
                // With a fastest emitter below 0.03 the call ends here, before playMode and the
                // tracked controller are written, so both keep their previous values.
                if (getEmitterSpeed() < 0.03f)
                {
                    return false;
                }
            }

            playMode = _mode;

            // in case play mode is condition track, the controller is always stored
            trackConditionChangeController = _mode == FeedbackPlayMode.ConditionChangesTrack ? _feedbackController : null;
            // Feedbacks are tried in list order, so with onlyPlayOne the first one that passes
            // shouldDiscard is the only one started.
            foreach (FeedbackController.ConditionalFeedback conditionalFeedback in _feedbackController.feedbacks)
            {
                if (shouldDiscard(_feedbackController, conditionalFeedback, playMode, DiscardMode.FromPlaying))
                    continue;

                createAndPlay(_feedbackController, conditionalFeedback, _customEmitterContext);
                atLeastOneFeedbackPlayed = true;
                
                // Play one then break
                if (_feedbackController.onlyPlayOne)
                    break; 
            }

            return atLeastOneFeedbackPlayed;
        }

        /// <summary>
        /// The instance is listed and, in Once mode, recorded before play runs, so even one that
        /// ends at once stays blocked from replaying.
        /// </summary>
        private void createAndPlay(FeedbackController _feedbackController, FeedbackController.ConditionalFeedback _conditionalFeedback, FeedbackCustomEmitterContext _customEmitterContext = null)
        {
            FeedbackInstance instance = new FeedbackInstance(_feedbackController, _conditionalFeedback, this, _customEmitterContext);
            instances.Add(instance);

            if (_feedbackController.triggerMode == FeedbackController.TriggerMode.Once)
                triggeredOnceConditionalFeedbacks.Add(_conditionalFeedback);
                
            instance.play(playMode);
        }

        /// <summary>
        /// Checks run in this order: mute, progress condition, trigger-mode limits (playing only),
        /// season filter and contact material filter; the first failing check returns true.
        /// </summary>
        private bool shouldDiscard(FeedbackController _feedbackController, FeedbackController.ConditionalFeedback _conditionalFeedback, FeedbackPlayMode _playMode, DiscardMode _mode)
        {
            if (_conditionalFeedback.mute)
            {
                return true;
            }
            // This flag is one-shot: the first call that gets past mute clears it, even if a later
            // check then discards. Across a tryPlay loop, only the first non-muted feedback skips
            // its progress check.
            if (_feedbackController.ignoreProgressConditionOnce)
            {
                _feedbackController.ignoreProgressConditionOnce = false;
            }
            else if (_conditionalFeedback.progressEvaluator.targetProgress && !_conditionalFeedback.progressEvaluator.matchesCurrentSave)
            {
                return true;
            }

            // When stopping, the trigger limits are skipped; otherwise an instance being
            // re-checked would match itself as playing and be stopped.
            if (_mode == DiscardMode.FromPlaying)
            {
                switch (_feedbackController.triggerMode)
                {
                    case FeedbackController.TriggerMode.Once:
                        if (triggeredOnceConditionalFeedbacks.Contains(_conditionalFeedback))
                            return true;
                        break;
                    case FeedbackController.TriggerMode.OneAtATime:
                        if (isPlaying(_conditionalFeedback))
                            return true;
                        break;
                    case FeedbackController.TriggerMode.OnePerFrame:
                        if (isPlayingSinceFrame(_conditionalFeedback, Time.frameCount))
                            return true;
                        break;
                }
            }

            var currentSeason = Manager.seasons.season;

            // ConditionUnmatchedSilent mode ignores the season filter, and so does a filter with
            // no flags set.
            if (_playMode != FeedbackPlayMode.ConditionUnmatchedSilent && _conditionalFeedback.seasonFilter.hasAnyFlag())
            {
                if (!_conditionalFeedback.seasonFilter.hasFlag(currentSeason))
                    return true;
            }

            // With no solver the material is null, so any feedback with a non-empty material
            // filter is discarded.
            var material = gameMaterialSolver != null ? gameMaterialSolver.solveFeedbackMaterial() : null;

            if (!_conditionalFeedback.contactMaterialFilter.isNullOrEmpty())
            {
                if (material == null)
                    return true;

                if (!_conditionalFeedback.contactMaterialFilter.contains(material))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finished instances of the controller that are still listed also receive stop until
        /// update removes them.
        /// </summary>
        public void stop(FeedbackController _feedbackController, bool _instant = false)
        {
            foreach (FeedbackInstance instance in instances)
            {
                if (instance.feedbackController != _feedbackController)
                    continue;

                instance.stop(_instant);
            }
        }

        public void stopAll(bool _instant = false)
        {
            foreach (FeedbackInstance instance in instances)
            {
                instance.stop(_instant);
            }
        }

        /// <summary>
        /// Unlike update, this destroys instances without calling onDone, and it also resets the
        /// Once history.
        /// </summary>
        public void clear()
        {
            foreach (FeedbackInstance instance in instances)
            {
                instance.destroy();
            }

            instances.Clear();
            triggeredOnceConditionalFeedbacks.Clear();
        }

        public void detach(Transform _newParent)
        {
            foreach (FeedbackInstance instance in instances)
                instance.detach(_newParent);
        }

        public void update()
        {
            foreach (FeedbackInstance instance in instances)
            {
                // First pass only collects; removing here would change instances during its own
                // foreach.
                if (!instance.isPlaying())
                    instanceListHelper.Add(instance);
            }

            if (instanceListHelper.Count > 0)
            {
                foreach (FeedbackInstance instance in instanceListHelper)
                {
                    // onDone runs before the instance leaves the list.
                    instance.onDone();
                    instances.Remove(instance);
                }

                instanceListHelper.Clear();
            }
        }

        /// <summary>
        /// Runs two passes over the tracked controller: first it stops instances that now fail
        /// shouldDiscard, then it starts feedbacks that pass and have no playing instance. New
        /// instances get no custom emitter context.
        /// </summary>
        public void updatePlayStopOnCondition()
        {
            if (playMode != FeedbackPlayMode.ConditionChangesTrack || trackConditionChangeController == null)
                return;

            // Every listed instance is checked against the tracked controller's settings, in
            // stopping mode, so trigger-mode limits do not stop it.
            foreach (FeedbackInstance instance in instances)
            {
                if (shouldDiscard(trackConditionChangeController, instance.conditionalFeedback, playMode, DiscardMode.FromStopping))
                    instance.stop(false);
            }
            foreach (FeedbackController.ConditionalFeedback conditionalFeedback in trackConditionChangeController.feedbacks)
            {
                if (shouldDiscard(trackConditionChangeController, conditionalFeedback, playMode, DiscardMode.FromPlaying))
                    continue;

                // This check covers every trigger mode, so even modes without a OneAtATime limit
                // never get a second playing instance of the same feedback here.
                bool isAlreadyPlaying = false;
                foreach (FeedbackInstance instance in instances)
                {
                    if (instance.conditionalFeedback == conditionalFeedback && instance.isPlaying())
                    {
                        isAlreadyPlaying = true;
                        break;
                    }
                }
                if (isAlreadyPlaying)
                    continue;

                createAndPlay(trackConditionChangeController, conditionalFeedback);
            }
        }

        /// <summary>
        /// Forwards the event to every listed instance of the controller, finished ones included,
        /// until update removes them.
        /// </summary>
        public void sendEvent(FeedbackController _feedbackController, EventData _event)
        {
            foreach (FeedbackInstance instance in instances)
            {
                if (instance.feedbackController != _feedbackController)
                    continue;

                instance.sendEvent(_event);
            }
        }
    }
}
