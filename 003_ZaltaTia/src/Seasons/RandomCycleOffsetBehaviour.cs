using UnityEngine;

namespace ZaltaTia.Seasons {
	/// <summary>
	/// A StateMachineBehaviour that simply sets the cycleOffset parameter to a random value when entering a state.
	/// Inherit from this to easily add the functionality to any StateMachineBehaviour.
	/// </summary>
	public abstract class RandomCycleOffsetBehaviour : BaseStateMachineBehaviour {
		//Constants.
		public static readonly int cycleOffset = Animator.StringToHash("cycleOffset");

		//Events.
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			base.OnStateEnter(animator, stateInfo, layerIndex);
			// Needs a float parameter named cycleOffset in the controller, typically bound to the
			// state's cycle offset, to have any effect.
			animator.SetFloat(cycleOffset, UnityEngine.Random.Range(0f, 1f));
		}
	}
}
