/*
 * Drives an Animator-based feedback prefab through a small state machine. stop optionally moves
 * the object under the nearest RenderSlicePage ancestor and then enters Disappearing, which plays
 * the "disappear" state. Update polls layer 0 every frame. Once that state reaches a normalized
 * time of 1, the object moves to Disappeared and its game object is destroyed.
 */
using UnityEngine;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	using FeedbackPrefab = ZaltaTia.Seasons.FeedbackPrefab;

	// Normalized time means really the state time, not the current playing clip
	public abstract class FeedbackAnimation : FeedbackPrefab
	{
		/// <summary>
		/// Hashed once so that Animator.Play and the shortNameHash comparison avoid string lookups.
		/// </summary>
		public static readonly int appearStateHash = Animator.StringToHash("appear");
		public static readonly int disappearStateHash = Animator.StringToHash("disappear");
		
		public bool detachOnStop;
		public Animator animator;
		
		private enum State {
			NotInit,
			
			Appearing,
			Appeared,
			
			Disappearing,
			Disappeared,
		}
		private State state = State.NotInit;
		
		public override void stop() {
			base.stop();
			
			// Moves this object directly under the nearest RenderSlicePage ancestor, if there is
			// one, so it no longer follows its former parent while it disappears.
			if(detachOnStop) {
				var page = base.getComponentInAncestors<RenderSlicePage>();
				if(page)
					transform.parent = page.transform;
			}
			
			goToState(State.Disappearing);
		}
		
		protected override void Update() {
			base.Update();
			
			updateState();
		}
		
		private void updateState() {
			switch(state) {
			case State.Appearing:
				var currInfoAppearing = animator.GetCurrentAnimatorStateInfo(0);
				if(currInfoAppearing.normalizedTime >= 1f) {
					goToState(State.Appeared);
				}
				break;
			case State.Disappearing:
				var currInfoDisappearing = animator.GetCurrentAnimatorStateInfo(0);
				// The hash check is needed because the state info can still describe the previous
				// state until the animator processes Play. Without it, a finished appear state
				// already at 1 would destroy the object at once.
				if(currInfoDisappearing.shortNameHash == disappearStateHash && currInfoDisappearing.normalizedTime >= 1f) {
					goToState(State.Disappeared);
				}
				break;
			}
		}
		
		/// <summary>
		/// Repeated requests for the current state are ignored, so a second stop does not restart
		/// the disappear animation.
		/// </summary>
		private void goToState(State _state) {
			if(this.state == _state)
				return;
			this.state = _state;
			
			switch(_state) {
			case State.Appearing:
				this.animator.Play(appearStateHash);
				break;
			case State.Disappearing:
				this.animator.Play(disappearStateHash);
				break;
			case State.Disappeared:
				Object.Destroy(this.gameObject);
				break;
			}
		}
	}
}
