/*
 * Keys the slice settings that RenderSlice.renderLights looks up.
 */
namespace ZaltaTia.Seasons
{
	public enum RenderSliceType
	{
		Playground,
	}
}
