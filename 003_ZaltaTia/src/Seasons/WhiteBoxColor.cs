/*
 * Tints every renderer on this object and its children, inactive ones included, with the seasonal
 * color's target scaled by factor, through one shared SwingMaterialPropertyBlock. OnEnable builds
 * the block, applies it, registers for season changes and marks a RibbonRenderer on the same
 * object with skipColor. Season changes and animation property updates both reapply the block.
 */
using ZaltaTia;
using Swing.Geometry;
using UnityEngine;
namespace ZaltaTia.Seasons
{
	using RibbonRenderer = Swing.Geometry.RibbonRenderer;

	public abstract class WhiteBoxColor :BaseMonoBehaviour, ISeasonInstantChangeListener, IEditorSeasonInstantChangeListener
	{
		public SeasonColors color = Color.white;
		public float factor = 1f;

		Renderer[] rendererArray;
		SwingMaterialPropertyBlock propertyBlock;

		void buildPropertyBlock()
		{
			if (propertyBlock != null)
				return;

			rendererArray = gameObject.GetComponentsInChildren<Renderer>( true );
			// Needs at least one renderer, because the block is created from the first one.
			propertyBlock = new SwingMaterialPropertyBlock( rendererArray[0] );
		}

		void applyPropertyBlock()
		{
			fillPropertyBlock();

			//append property block to all the renderers downstream
			for (int i = 0; i < rendererArray.Length; i++)
			{
				var _renderer = rendererArray[i];
				// Skips renderers that have been destroyed since the array was captured.
				if (_renderer)
					_renderer.SetPropertyBlock( propertyBlock.block );
			}
		}

		void fillPropertyBlock()
		{
			// Without a seasons manager the block is not written and keeps its previous contents.
			if (!Manager.seasons)
				return;

			// Color times Color is per channel, and the factor color has alpha 1: factor 0.5 on
			// (1, 0.8, 0.6, 1) gives (0.5, 0.4, 0.3, 1).
			propertyBlock.SetColor( ShaderID._Color, color.target * new Color( factor, factor, factor ) );
		}

		#region callback

		void registerCallback()
		{
			if (!Manager.seasons)
				return;

			Manager.seasons.register( this );
			Manager.seasons.register( (IEditorSeasonInstantChangeListener) this );
		}

		void unregisterCallback()
		{
			if (!Manager.seasons)
				return;

			Manager.seasons.unregister( this );
			Manager.seasons.unregister( (IEditorSeasonInstantChangeListener) this );
		}
		#endregion

		void ISeasonInstantChangeListener.onSeasonInstantChange(Season _season)
		{
			applyPropertyBlock();
		}

		void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season)
		{
			applyPropertyBlock();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			buildPropertyBlock();
			applyPropertyBlock();
			registerCallback();
			RibbonRenderer ribbon = GetComponent<RibbonRenderer>();
			if (ribbon)
				ribbon.skipColor = true;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			unregisterCallback();
		}

		protected override void OnDidApplyAnimationProperties()
		{
			base.OnDidApplyAnimationProperties();
			// Reapplies after animation writes, so animated color or factor values reach the
			// renderers.
			applyPropertyBlock();
		}
	}
}
