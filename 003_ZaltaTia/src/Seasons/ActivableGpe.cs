/*
 * Defines what an activable object answers when queried, and the interface an activator uses to
 * start its activation, with a completion callback, or to ask whether to cancel.
 */
namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum ActivableGpeQueryResult {
		Discard,
		/// <summary>
		/// None is an alias of Discard; both are 0.
		/// </summary>
		None = Discard,
		SeasonActivation,
		YapActivation,
		SeasonAndYapActivation,
	}

	//================================================================================
	//
	public interface IActivableGpe {
		ActivableGpeQueryResult queryActivation();

		void onActivation(GpeActivator _activator,System.Action _activationDoneCallback);
		bool shouldCancelActivation(GpeActivator _activator);
	}
}
