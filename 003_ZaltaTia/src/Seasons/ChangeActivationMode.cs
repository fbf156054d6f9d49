/*
 * Says whether a change turns activation on, off, or flips it.
 */
namespace ZaltaTia.Seasons
{
	//================================================================================
	//
	public enum ChangeActivationMode {
		Activate,
		Deactivate,
		ToggleActivation,
	}
}
