using UnityEngine;
namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Provides seasonal control over which material gets assigned to a renderer. It will immedietely set the material while in editor, and switch materials during runtime if season changes.
	/// </summary>
	public abstract class MaterialSwitcher : BaseMonoBehaviour, ISeasonInstantChangeListener, IEditorSeasonInstantChangeListener
	{
		[TextureDefinition]
		public SeasonTextureDefinition textureDefinition;

		[DependsOnNot("hasDefinition")]
		public SeasonMaterial materials;

		Renderer renderer;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!renderer)
				renderer = GetComponent<Renderer>();
			registerCallback();
			// The current season is applied at once, so the material is right before any season
			// event. Manager.seasons must exist here.
			switchMaterial( Manager.seasons.season );
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			unregisterCallback();
		}


		void registerCallback()
		{
			Manager.seasons.register( this );
			Manager.seasons.register( (IEditorSeasonInstantChangeListener) this );
		}

		void unregisterCallback()
		{
			Manager.seasons.unregister( this );
			Manager.seasons.unregister( (IEditorSeasonInstantChangeListener) this );
		}

		void ISeasonInstantChangeListener.onSeasonInstantChange(Season _season)
		{
			switchMaterial( _season );
		}

		void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season)
		{
			switchMaterial( _season );
		}

		void switchMaterial(Season _season)
		{
			// An assigned definition takes precedence over materials. Its getMaterial falls back
			// to the base texture's material when the season has none.
			renderer.sharedMaterial = textureDefinition ? textureDefinition.getMaterial( _season ) : materials[_season];
		}
	}
}
