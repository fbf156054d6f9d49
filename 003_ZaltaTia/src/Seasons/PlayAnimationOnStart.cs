/*
 * Plays, once at Start, the animator state named after the assigned clip.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	public abstract class PlayAnimationOnStart : BaseMonoBehaviour {
		//Editor.
		public Animator animator = null;
		public AnimationClip animationClip = null;

		//Events.
		protected override void Start() {
			base.Start();
			animator.Play(animationClip.name);
		}
	}
}
