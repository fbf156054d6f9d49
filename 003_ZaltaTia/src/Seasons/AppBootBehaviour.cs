/*
 * Lists where the application starts: splash, main menu or options.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	// 
	public enum AppBootBehaviour
	{
		SplashScreen,
		MainMenu,
		AppOptions,
	}
}
