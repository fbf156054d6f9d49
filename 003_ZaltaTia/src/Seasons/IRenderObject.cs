/*
 * Adds no members of its own to IRenderElement.
 */
namespace ZaltaTia.Seasons
{
	public interface IRenderObject : IRenderElement
	{
	}
}
