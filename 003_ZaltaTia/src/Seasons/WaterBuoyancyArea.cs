/*
 * A water area that acts as its own stim factory. Each stim it creates points back at the area, so
 * receivers can read its state and buoyancyLevel. The state setter turns the serialized
 * StimEmitter on for Water and Ice and off for Unactive.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public class WaterBuoyancyStim : StimEvent
    {
        public WaterBuoyancyArea buoyancyArea;
    }

    public abstract class WaterBuoyancyArea : BaseMonoBehaviour, IStimFactory
    {
        /// <summary>
        /// Active and Passive are aliases that share Water's and Ice's values.
        /// </summary>
        public enum State
        {
            Water,
            Ice,
            Unactive,
            Active = Water,
            /// <summary>
            /// Frozen water carries without buoyancy.
            /// </summary>
            Passive = Ice
        }

        public Transform buoyancyLevel;

        [SerializeField, Header("internal")] private StimEmitter stim;

        /// <summary>
        /// Starts at Water without touching stim, so assigning Water first returns early and leaves
        /// stim.enabled as serialized.
        /// </summary>
        private State m_state = State.Water;

        public State state
        {
            get { return m_state; }
            set
            {
                if (m_state == value)
                {
                    return;
                }

                m_state = value;
                switch (value)
                {
                    case State.Ice:
                        stim.enabled = true;
                        break;
                    case State.Water:
                        stim.enabled = true;
                        break;
                    case State.Unactive:
                        stim.enabled = false;
                        break;
                }
            }
        }

        StimEvent IStimFactory.createStim()
        {
            return new WaterBuoyancyStim
            {
                buoyancyArea = this
            };
        }
    }
}
