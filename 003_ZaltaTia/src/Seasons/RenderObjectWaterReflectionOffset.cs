/*
 * Registers like RenderObject, but culls against vertically stretched bounds and switches a shader
 * keyword depending on the render pass.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class RenderObjectWaterReflectionOffset : BaseMonoBehaviour,
		IRenderObject, IRenderElement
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
			// Bounds keep their center when the size changes, so a height of 2 becomes 200. The
			// culling box then reaches 99 units further above and below the renderer than its real
			// bounds.
			var bounds = renderer.bounds;
			var size = bounds.size;
			size.y *= 100;
			bounds.size = size;

			var visible = FrustumCulling.isVisible(bounds);
			if (visible)
			{
				// Sorting uses the sorting transform's z together with the renderer's
				// sortingOrder; hidden objects report weight 0.
				_sortingWeight = RenderManager.computeSortingWeight(sortingTransform.position.z, renderer.sortingOrder);
				return true;
			}
			else
			{
				_sortingWeight = 0;
				return false;
			}
		}

		void IRenderElement.render(RenderContext _context)
		{
			// The keyword is off for the Object and WaterReflectionSoftPass passes and on for
			// every other pass. Because it is set on sharedMaterial, the change reaches every
			// renderer that uses that material.
			if (_context.pass == RenderPass.Object ||
				_context.pass == RenderPass.WaterReflectionSoftPass)
			{
				renderer.sharedMaterial.DisableKeyword("SWING_REFLECTION_OFFSET");
				_context.render(renderer);
			}
			else
			{
				renderer.sharedMaterial.EnableKeyword("SWING_REFLECTION_OFFSET");
				_context.render(renderer);
			}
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
