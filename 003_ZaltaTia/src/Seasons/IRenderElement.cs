using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Something a render slice draws: pre-culled for its bounds and flags, then culled and
	/// sorted by weight, then rendered once per pass.
	/// </summary>
	public interface IRenderElement
	{
		GameObject gameObject { get; }
		Transform sortingTransform { get; set; }

		void preCull(out Bounds _bounds, out RenderFlags _flags);
		bool cullAndSort(out long _sortingWeight);
		void render(RenderContext _context);
	}
}
