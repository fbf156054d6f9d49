using System;
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Totem that plays activate on enter and inactivate on exit, each after a short random delay.
    /// </summary>
    public abstract class Totem : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        #region data
        private enum State
        {
            Invalid,
            Active,
            Inactive
        }

        [Serializable]
        public class AnimParams
        {
            public static readonly int inactivate = Animator.StringToHash("inactivate");
            public static readonly int activate = Animator.StringToHash("activate");

            public Animator animator;
        }

        private State state;
        /// <summary>
        /// State of the most recent trigger event, read when a delayed reaction runs.
        /// </summary>
        private TriggerData.State lastEventState;
        /// <summary>
        /// The delay is picked uniformly between 0.1 and 0.5 s for each event, so totems sharing a
        /// trigger react at slightly different times.
        /// </summary>
        private FloatRange reactionTime = new FloatRange(0.1f, 0.5f);
        public AnimParams animParams;
        public Trigger trigger;
        #endregion

        #region interface
        protected override void Awake()
        {
            base.Awake();

            this.state = State.Inactive;

            if (trigger)
            {
                trigger.transform.positionZ(0.0f);
            }
        }
        void IEventListener<TriggerData>.onEvent(TriggerData _event)
        {
            // The active check happens when the event arrives, not when the delayed call runs.
            if ( ! gameObject.activeInHierarchy ) return;
            lastEventState = _event.state;
            delayCall (Wait.forSeconds (reactionTime.lerp (UnityEngine.Random.value)), () => { onEvent (_event); });
        }

        private void onEvent(TriggerData _event)
        {
            switch (lastEventState)
            {
                case TriggerData.State.Enter:
                    // Random delays can make an Exit run before an earlier Enter, so each delayed
                    // call applies the most recent event's state. The state guard drops a repeated
                    // Enter or Exit, so each animator trigger fires once per transition.
                    if (state != State.Active)
                    {
                        state = State.Active;
                        animParams.animator.SetTrigger(AnimParams.activate);
                    }
                    break;
                case TriggerData.State.Exit:
                    if (state != State.Inactive)
                    {
                        state = State.Inactive;
                        animParams.animator.SetTrigger(AnimParams.inactivate);
                    }
                    break;
            }
        }
        #endregion
    }
}
