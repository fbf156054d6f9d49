/*
 * Receives the seasons a transition goes from and to, as it starts.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ISeasonTransitionStartListener {
		void onSeasonTransitionStart(Season _from, Season _to);
	}
}
