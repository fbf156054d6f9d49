/*
 * Chooses between normal blending and additive blending, Blend being 0.
 */
namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum BlendMode {
		Blend,
		Additive
	}
}
