/*
 * Four points in a frame, named after engine update and camera callbacks.
 */
namespace ZaltaTia.Seasons
{
	public enum RenderEvent
	{
		LateUpdate,
		OnPreCull,
		OnPreRender,
		OnPostRender,
	}
}
