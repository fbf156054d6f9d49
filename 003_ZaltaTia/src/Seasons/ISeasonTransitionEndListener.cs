/*
 * Receives the seasons a transition went from and to, once it ends.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ISeasonTransitionEndListener {
		void onSeasonTransitionEnd(Season _from, Season _to);
	}
}
