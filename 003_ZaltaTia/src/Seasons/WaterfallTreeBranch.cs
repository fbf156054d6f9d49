using UnityEngine;


using Swing;

using Swing.Geometry;



namespace ZaltaTia.Seasons {
	/// <summary>
	/// Plays grow and melt animations on one branch by comparing the waterfall's factor with the
	/// branch's own cursorAppear position.
	/// </summary>
	public abstract class WaterfallTreeBranch : BaseMonoBehaviour {

		public static readonly int instantUnborn = Animator.StringToHash("instant unborn");

		public static readonly int grow = Animator.StringToHash("grow");

		public static readonly int melt = Animator.StringToHash("melt");

		public static readonly int instantGrow = Animator.StringToHash("instant grow");



		public Animator animator;



		public float cursorAppear {

			get; set;

		}



		private enum State {

			Invalid,

			Unborn,

			Born

		}



		private State state = State.Invalid;

		private float cursor;



		public void onCursorInit(float _cursor) {

			// A branch is born when its position lies beyond the factor: at 0.4 it appears
			// instantly while frozen (0) and starts unborn while liquid (1).
			var animatorState = cursorAppear > _cursor;

			animator.SetTrigger(animatorState ? instantGrow : instantUnborn);

			state = animatorState ? WaterfallTreeBranch.State.Born : WaterfallTreeBranch.State.Unborn;

			cursor = _cursor;

		}



		public void onCursorChanged(float _cursor) {

			float oldCursor = cursor;

			cursor = _cursor;



			// A branch grows only when the factor falls to or below its position, and melts only
			// when the factor rises to or above it. The state check keeps a trigger from being
			// sent twice.
			if(cursor < oldCursor && cursor <= cursorAppear && state != State.Born) {

				state = State.Born;

				animator.SetTrigger(grow);

			}

			else if(cursor > oldCursor && cursor >= cursorAppear && state != State.Unborn) {

				state = State.Unborn;

				animator.SetTrigger(melt);

			}

		}

	}

}
