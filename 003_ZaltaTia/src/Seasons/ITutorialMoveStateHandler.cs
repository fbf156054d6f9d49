/*
 * Decides whether the move tutorial should be played.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ITutorialMoveStateHandler {
		bool shouldDoMoveTutorial();
	}
}
