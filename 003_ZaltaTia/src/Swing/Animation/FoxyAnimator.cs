/*
 * Wraps an Animator with cached hashes for Speed and Jump. The speed property reads and writes the
 * float parameter through its hash, so animator must be assigned first.
 */
using UnityEngine;


namespace Swing.Animation
{
	public class FoxyAnimator
	{
	    [System.Serializable]
	    public class Parameters
	    {
	        public Animator animator;

            public readonly static int speedHash = Animator.StringToHash("Speed");
            public readonly static int jumpHash = Animator.StringToHash("Jump");

	        public float speed
	        {
	            get { return animator.GetFloat(speedHash); }
	            set { animator.SetFloat(speedHash, value); }
	        }
	    }

        public Parameters parameters;
	}
}
