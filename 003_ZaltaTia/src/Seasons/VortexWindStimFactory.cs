/*
 * Stim factory that copies its runtime-settable targetPos and dir into each new VortexWindStim.
 * Since these are Vector2 values, later changes do not reach stims already made.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class VortexWindStimFactory : BaseMonoBehaviour, IStimFactory
    {
        public Vector2 targetPos { get; set; }
        public Vector2 dir { get; set; }

        StimEvent IStimFactory.createStim()
        {
            return new VortexWindStim
            {
                targetPos = targetPos,
                dir = dir
            };
        }
    }
}
