/*
 * Handles a BreakQuery and a BreakEvent, one overload for each.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IBreakEventListener {
		void onEvent(BreakQuery _event);
		void onEvent(BreakEvent _event);
	}
}
