/*
 * A RenderObject that also carries a light element. The nested LightElement implements
 * IRenderLight on top of the owner's lightRenderer, taking its bounds, culling and sorting from
 * it. It draws only in the front or back light passes that its type flags allow. The owner makes
 * itself the element's owner and forwards enable, disable and parent changes to the element's
 * render data.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A render object that also lights its slice: lightRenderer is drawn in the light passes
	/// its light element's flags select.
	/// </summary>
	public abstract class GuirlandRenderObjectAndLight : RenderObject
	{
		[Serializable]
		public class LightElement : IRenderLight
		{
			public LightFlags type = LightFlags.FrontAndBack;
			public bool global;
			public bool globalOnlyAffectBeneathLayers;
			public bool additive;
			public float attenuation = 1f;
			public float brightAttenuation = 1f;

			/// <summary>
			/// Assigned in OnEnable, before the element is handed to its render data. Every member
			/// below reads it through owner.
			/// </summary>
			[NonSerialized] public GuirlandRenderObjectAndLight owner;
			[NonSerialized] public RenderElementData<IRenderLight> renderElement;

			#region IRenderLight
			bool IRenderLight.global { get { return global; } }
			bool IRenderLight.globalOnlyAffectBeneathLayers { get { return globalOnlyAffectBeneathLayers; } }
			float IRenderLight.attenuation { get { return attenuation; } set { attenuation = value; } }
			float IRenderLight.brightAttenuation { get { return brightAttenuation; } set { brightAttenuation = value; } }
			bool IRenderLight.additive { get { return additive; } }
			#endregion

			#region IRenderElement
			GameObject IRenderElement.gameObject { get { return owner.gameObject; } }
			/// <summary>
			/// Sorting always follows the owner's transform, and the setter discards any value.
			/// </summary>
			Transform IRenderElement.sortingTransform { get { return owner.sortingTransform; } set { } }

			void IRenderElement.preCull(out Bounds _bounds, out RenderFlags _flags)
			{
				_bounds = owner.lightRenderer.bounds;
				_flags = RenderFlags.Default;
			}

			bool IRenderElement.cullAndSort(out long _sortingWeight)
			{
				return RenderManager.cullAndSort(owner.lightRenderer, owner.sortingTransform, out _sortingWeight);
			}

			void IRenderElement.render(RenderContext _context)
			{
				// Any pass other than FrontLight is treated as a back pass. A type holding only
				// Front therefore skips every other pass.
				var flag = _context.pass == RenderPass.FrontLight ? LightFlags.Front : LightFlags.Back;
				if ((type & flag) == 0)
					return;

				var renderer = owner.lightRenderer;
				// Attenuations are written to the renderer on each draw, so values set through
				// IRenderLight take effect on the next pass.
				RendererUtility.setFloat(ShaderID._LightAttenuation, renderer, attenuation);
				RendererUtility.setFloat(ShaderID._BrightAttenuation, renderer, brightAttenuation);
				_context.render(renderer, additive ? Manager.data.render.lightAdditive : Manager.data.render.lightBlend);
			}
			#endregion
		}

		public Renderer lightRenderer;
		public LightElement lightElement = new LightElement();

		#region MonoBehaviour
		protected override void OnEnable()
		{
			base.OnEnable();

			// The owner must be set before onEnable receives the element.
			lightElement.owner = this;
			lightElement.renderElement.onEnable(lightElement);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			lightElement.renderElement.onDisable(lightElement);
		}

		protected override void OnTransformParentChanged()
		{
			base.OnTransformParentChanged();

			lightElement.renderElement.onTransformParentChanged(lightElement);
		}
		#endregion
	}
}
