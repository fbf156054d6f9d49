/*
 * Picks a sprite for a season, from the SeasonSpriteDefinition asset when assigned, otherwise from
 * sprites. It sends the sprite's textures, the back scale/offset and optionally a seasonal color
 * to a SpriteRenderer. With a propertyBlockProvider, a season change only records the season and
 * requests a rebuild; the provider later calls fillBlock with its own block. Without a provider,
 * switchSpriteAndColor reads the renderer's block, overwrites the values and sets it back. A
 * season without a front sprite clears and disables the renderer.
 */
using ZaltaTia.MaterialModifier;
using UnityEngine;
namespace ZaltaTia.Seasons
{
	using MaterialPropertyBlockProvider = ZaltaTia.MaterialModifier.MaterialPropertyBlockProvider;

	/// <summary>
	/// Provides seasonal control over which Sprite gets assigned to a sprite renderer. It will immedietely set the sprite while in editor, and switch sprites during runtime if season changes.
	/// </summary>
	public abstract class SpriteSwitcher : BaseMonoBehaviour, ISeasonInstantChangeListener, IEditorSeasonInstantChangeListener, IMaterialModifier
	{
		public SpriteRenderer spriteRenderer;

		[SpriteDefinition]
		public SeasonSpriteDefinition spriteDefinition;

		[DependsOnNot("hasDefinition")]
		public SeasonSprites sprites;

		[DependsOn("switchColors")]
		public SeasonColors colors = Color.white;
		public bool switchColors;

		public MaterialPropertyBlockProvider propertyBlockProvider;
		/// <summary>
		/// Season remembered for the provider's later fillBlock call; it holds Season's default
		/// value until the first switch.
		/// </summary>
		Season propertyBlockProviderSeason;
		MaterialPropertyBlock propertyBlock;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!spriteRenderer)
			{
				// When no renderer is assigned, takes the one stored inside sprites and clears it
				// there, so the handover happens only once.
				spriteRenderer = sprites.spriteRenderer;
				sprites.spriteRenderer = null;
			}
			registerCallback();
			switchSpriteAndColor( Manager.seasons.season );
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
			switchSpriteAndColor( _season );
		}

		void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season)
		{
			switchSpriteAndColor( _season );
		}

		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			Season season = propertyBlockProviderSeason;
			// A plain sprite is wrapped with no back, so the rim texture becomes black and the rim
			// scale/offset stays (1,1,0,0).
			var sprite = spriteDefinition ? spriteDefinition.getSprite( season ) : new MetaSprite( sprites[season] );

			Texture2D texture;
			if (sprite.front)
				texture = sprite.front.texture;
			else
			{
				spriteRenderer.sprite = null;
				spriteRenderer.enabled = false;
				return;
			}
			spriteRenderer.sprite = sprite.front;
			spriteRenderer.enabled = true;

			_block.SetTexture( ShaderID._MainTex, texture );
			_block.SetTexture( ShaderID._RimTex, sprite.back ? sprite.back.texture : Texture2D.blackTexture );
			_block.SetVector( ShaderID._RimTex_ST, sprite.backST );

			// Unlike the direct path, no color is written here when switchColors is off.
			if (switchColors)
			{
				_block.SetColor( ShaderID._Color, colors[season] );
				// Resets the renderer's own color to white, so the seasonal variation comes only
				// from the block's _Color.
				spriteRenderer.color = Color.white;
			}
		}

		bool IMaterialModifier.isMultiSeason
		{
			get { return true; }
		}

		bool IMaterialModifier.allowHideInInspector
		{
			get { return false; }
		}

		void switchSpriteAndColor(Season _season)
		{
			// With a provider, the block is written later through fillBlock rather than here.
			if (propertyBlockProvider)
			{
				propertyBlockProviderSeason = _season;
				propertyBlockProvider.requestRebuild();
				return;
			}

			var sprite = spriteDefinition ? spriteDefinition.getSprite( _season ) : new MetaSprite( sprites[_season] );

			Texture2D texture;
			if (sprite.front)
				texture = sprite.front.texture;
			else
			{
				spriteRenderer.sprite = null;
				spriteRenderer.enabled = false;
				return;
			}
			spriteRenderer.sprite = sprite.front;
			spriteRenderer.enabled = true;

			if (propertyBlock == null)
				propertyBlock = new MaterialPropertyBlock();
			// Reads the renderer's current block first, so values already set by others survive
			// the SetPropertyBlock below, which replaces the whole block.
			spriteRenderer.GetPropertyBlock( propertyBlock );

			propertyBlock.SetTexture( ShaderID._MainTex, texture );
			propertyBlock.SetTexture( ShaderID._RimTex, sprite.back ? sprite.back.texture : Texture2D.blackTexture );
			propertyBlock.SetVector( ShaderID._RimTex_ST, sprite.backST );

			if (switchColors)
			{
				propertyBlock.SetColor( ShaderID._Color, colors[_season] );
				spriteRenderer.color = Color.white;
			}
			else
				propertyBlock.SetColor( ShaderID._Color, Color.white );

			spriteRenderer.SetPropertyBlock( propertyBlock );
		}
	}
}
