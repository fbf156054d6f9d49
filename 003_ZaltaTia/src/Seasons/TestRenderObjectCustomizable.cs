/*
 * Keeps RenderObject's registration, bounds and culling, but re-implements render to draw the
 * renderer with customMaterial instead.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class TestRenderObjectCustomizable : RenderObject,
		IRenderObject, IRenderElement
	{
		public Material customMaterial;

		void IRenderElement.render(RenderContext _context)
		{
			_context.render(renderer, customMaterial);
		}

		GameObject IRenderElement.gameObject { get { return gameObject; } }
	}
}
