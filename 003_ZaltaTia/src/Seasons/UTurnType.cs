/*
 * Two U-turn kinds: Normal is 0, the default, and HighSpeed.
 */
namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum UTurnType {
		Normal,
		HighSpeed,
	}
}
