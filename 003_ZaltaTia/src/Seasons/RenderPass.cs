/*
 * Selects what RenderSlice.render draws; the clear passes draw nothing there.
 */
namespace ZaltaTia.Seasons
{
	public enum RenderPass
	{
		Clear,
		ClearTransparent,
		ZPrepass,
		BackLight,
		FrontLight,
		WaterReflection,
		WaterReflectionSoftPass,
		WaterReflectionMRT,
		Object,
		VisibilityMask,
		SeasonTransition,
		WindArea,
	}
}
