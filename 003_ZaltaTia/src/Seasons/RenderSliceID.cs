/*
 * Names a slice; RenderSlicePage.id picks the slice its elements join.
 */
namespace ZaltaTia.Seasons
{
	public enum RenderSliceID
	{
		Playground,
		Foreground1,
	}
}
