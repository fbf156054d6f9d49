/*
 * Registers this object's Renderer with the custom render pipeline through renderElement. It
 * reports renderer bounds and flags for pre-culling, leaves cull and sort to RenderManager using
 * sortingTransform, and draws the renderer with its own materials. OnEnable fills sortingTransform
 * and renderer only when they are unset, so values assigned earlier survive re-enabling.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class RenderObject : BaseMonoBehaviour,
		IRenderObject, IRenderElement, IRenderSortingTransform
	{
		public RenderFlags flags = RenderFlags.Default;

		protected Renderer renderer;
		protected RenderElementData<IRenderObject> renderElement;

		public Transform sortingTransform { get; set; }

		void IRenderElement.preCull(out Bounds _bounds, out RenderFlags _flags)
		{
			_bounds = renderer.bounds;
			_flags = flags;
		}

		bool IRenderElement.cullAndSort(out long _sortingWeight)
		{
			return RenderManager.cullAndSort(renderer, sortingTransform, out _sortingWeight);
		}

		void IRenderElement.render(RenderContext _context)
		{
			_context.render(renderer);
		}

		#region MonoBehaviour
		protected override void OnEnable()
		{
			dummy_OnEnable();

			if (!sortingTransform)
				sortingTransform = transform;

			if (!renderer)
				renderer = GetComponent<Renderer>();

			renderElement.onEnable(this);
		}

		protected override void OnDisable()
		{
			dummy_OnDisable();

			renderElement.onDisable(this);
		}

		protected override void OnTransformParentChanged()
		{
			dummy_OnTransformParentChanged();

			renderElement.onTransformParentChanged(this);
		}
		#endregion

		#region IRenderElement
		GameObject IRenderElement.gameObject { get { return gameObject; } }
		#endregion
	}
}
