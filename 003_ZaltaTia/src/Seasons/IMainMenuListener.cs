/*
 * Called back when the game returns to the main menu.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IMainMenuListener {
		void onReturnToMainMenu();
	}
}
