using UnityEngine;

namespace ZaltaTia.Seasons
{
	public static class BoundsExtensions
	{
		/// <summary>
		/// Contains every point: an element with these bounds is never culled.
		/// </summary>
		public static Bounds infiniteBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.one * float.PositiveInfinity); }
		}

		/// <summary>
		/// The world bounds of all the renderers; empty bounds at the origin when there is none.
		/// </summary>
		public static Bounds computeBounds(this Renderer[] _renderers)
		{
			var bounds = new Bounds();
			bool first = true;
			for (int i = 0, count = _renderers != null ? _renderers.Length : 0; i < count; i++)
			{
				Renderer renderer = _renderers[i];
				if (!renderer)
				{
					continue;
				}
				if (first)
				{
					bounds = renderer.bounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate(renderer.bounds);
				}
			}
			return bounds;
		}
	}
}
