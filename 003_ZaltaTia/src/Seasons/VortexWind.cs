/*
 * Plays a wind animation and destroys its object once the current state on animator layer 0
 * reports a normalized time past 1, that is, after one full play of the clip.
 */
using UnityEngine;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class VortexWind : BaseMonoBehaviour
	{
        #region params

        public VortexWindStimFactory vortexWindOnStim;

        public Animator animator;
        
		#endregion

        #region MonoBehaviour

		protected override void Update()
        {
            base.Update();

            if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
            {
                gameObject.destroy();
            }
        }

		#endregion
	}
}
