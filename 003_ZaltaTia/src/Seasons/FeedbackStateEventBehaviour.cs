/*
 * State machine behaviour that starts or stops the configured feedback controllers when an
 * animator state is entered or exited. It does this through the FeedbackEventAnimationBridge
 * component found on the animator's GameObject. Events run in array order, and only those whose
 * event type matches the callback are used.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class FeedbackStateEventBehaviour : BaseStateMachineBehaviour
    {
        public enum EventType
        {
            Enter,
            Exit,
        }

        public enum Action
        {
            Start,
            Stop,
        }

        [System.Serializable]
        public class StateEvent
        {
            public EventType eventType;
            public Action action;
            public FeedbackController feedbackController;
        }

        public StateEvent[] events;

        private FeedbackEventAnimationBridge bridge;

        /// <summary>
        /// The bridge is fetched once and cached. If none is found, the field stays null and the
        /// lookup is tried again on the next enter or exit.
        /// </summary>
        private void initBridge(Animator _animator)
        {
            if (bridge) return;
            bridge = _animator.GetComponent<FeedbackEventAnimationBridge>();
        }

        public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            base.OnStateEnter(_animator, _stateInfo, _layerIndex);
            initBridge(_animator);

            // A null events array would make this foreach throw; an empty one does nothing.
            foreach (var ev in events)
            {
                if (ev.eventType == EventType.Enter)
                    executeEvent(ev);
            }
        }

        public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            base.OnStateExit(_animator, _stateInfo, _layerIndex);
            initBridge(_animator);

            foreach (var ev in events)
            {
                if (ev.eventType == EventType.Exit)
                    executeEvent(ev);
            }
        }

        private void executeEvent(StateEvent _event)
        {
            // Without a bridge, start and stop events are dropped silently.
            if (bridge == null) return;

            switch (_event.action)
            {
                case Action.Start:
                    bridge.playFeedbackFromStateMachine(_event.feedbackController);
                    break;
                case Action.Stop:
                    bridge.stopFeedbackFromStateMachine(_event.feedbackController);
                    break;
            }
        }
    }
}
