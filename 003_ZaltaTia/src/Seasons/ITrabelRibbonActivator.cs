/*
 * Reports, through isTravelVisible, whether the travel is currently visible.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ITrabelRibbonActivator {
		bool isTravelVisible();
	}
}
