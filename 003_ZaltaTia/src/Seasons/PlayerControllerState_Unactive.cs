/*
 * Gives the unactive player state a field holding a LifeCycleState value.
 */
namespace ZaltaTia.Seasons {
	public abstract partial class PlayerController {
		[System.Serializable]
		protected partial class StateUnactive : State {

			PlayerController.LifeCycleState lifeCycleStateRestore;
		}
	}
}
