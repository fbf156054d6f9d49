/*
 * While it is enabled, the most recently enabled area holds the shared
 * Manager.gameplay.spiritOpening slot and replaces any earlier one.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Registers itself as Manager.gameplay.spiritOpening while enabled. riseToSurfaceSequence
    /// starts the sequence held under riseToSurfaceRoot.
    /// </summary>
    public abstract class SpiritOpeningGameplayArea : BaseMonoBehaviour
    {
        public GameObject riseToSurfaceRoot;

        protected override void OnEnable()
        {
            base.OnEnable();
            Manager.gameplay.spiritOpening = this;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // The comparison means that an area disabled after another took the slot leaves that
            // other area registered.
            if (Manager.gameplay.spiritOpening == this)
                Manager.gameplay.spiritOpening = null;
        }

        public void riseToSurfaceSequence()
        {
            // Without a root, the call does nothing.
            if (riseToSurfaceRoot)
                riseToSurfaceRoot.SetActive(true);
        }
    }
}
