/*
 * Acts as a light element in the custom render pipeline by drawing its own Renderers with a light
 * material. OnEnable caches GetComponents<Renderer> from this GameObject only, so renderers added
 * later are ignored until it is enabled again. Pre-cull bounds cover all cached renderers.
 * cullAndSort always reports the light as visible, sorted by its transform with order 0. The
 * sortingTransform setter discards assignments and always returns this transform.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class TestRenderLight : BaseMonoBehaviour,
		IRenderLight, IRenderElement
	{
		public LightType type;

		public bool global;
		public bool globalOnlyAffectBeneathLayers;

		public float attenuation;
		public float brightAttenuation;

		public bool additive;
		public Material customMaterial;

		private Renderer[] renderersCache;

		protected RenderElementData<IRenderLight> renderElement;

		protected override void OnEnable()
		{
			dummy_OnEnable();

			renderersCache = GetComponents<Renderer>();
			renderElement.onEnable(this);
		}

		protected override void OnDisable()
		{
			dummy_OnDisable();

			renderElement.onDisable(this);
		}

		#region IRenderLight
		bool IRenderLight.global { get { return global; } }
		bool IRenderLight.globalOnlyAffectBeneathLayers { get { return globalOnlyAffectBeneathLayers; } }
		float IRenderLight.attenuation { get { return attenuation; } set { attenuation = value; } }
		float IRenderLight.brightAttenuation { get { return brightAttenuation; } set { brightAttenuation = value; } }
		bool IRenderLight.additive { get { return additive; } }
		#endregion

		#region IRenderElement
		GameObject IRenderElement.gameObject { get { return gameObject; } }
		Transform IRenderElement.sortingTransform { get { return transform; } set { } }

		void IRenderElement.preCull(out Bounds _bounds, out RenderFlags _flags)
		{
			_bounds = renderersCache.computeBounds();
			_flags = RenderFlags.Default;
		}

		bool IRenderElement.cullAndSort(out long _sortingWeight)
		{
			_sortingWeight = RenderManager.computeSortingWeight(transform, 0);
			return true;
		}

		void IRenderElement.render(RenderContext _context)
		{
			// Front lights draw only in the FrontLight pass and Back lights in every other pass;
			// any other type draws in all passes.
			var pass = _context.pass == RenderPass.FrontLight;

			switch (type)
			{
				case LightType.Front:
				if (!pass)
					return;
				break;

				case LightType.Back:
				if (pass)
					return;
				break;
			}

			// customMaterial takes priority; otherwise additive chooses between the shared
			// additive and blend light materials from Manager.data.render.
			var material = customMaterial != null ? customMaterial : (additive ? Manager.data.render.lightAdditive : Manager.data.render.lightBlend);

			for (var i = 0; i<renderersCache.Length; i++)
			{
				var renderer = renderersCache[i];
				_context.render(renderer, material);
			}
		}
		#endregion
	}
}
