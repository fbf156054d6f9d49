/*
 * Pushes wind sway, color, fade, phase and optional sprite values to the shaders of a set of
 * renderers through material property blocks. Without a propertyBlockProvider, applyPropertyBlock
 * builds one block from the first renderer and sets it on every renderer, on enable and whenever
 * windStrength is assigned. With a provider, applyProperties only asks it to rebuild, and the
 * explicit IMaterialModifier.fillBlock writes the same values into a block it is handed.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class BushProperty : ZaltaTia.BaseMonoBehaviour,
    ZaltaTia.MaterialModifier.IMaterialModifier
	{
		public Renderer[] renderers;
		
		/// <summary>
		/// Created lazily from renderers[0] on the first direct apply and reused afterwards; the
		/// one block goes to every renderer, so all get the same values.
		/// </summary>
		SwingMaterialPropertyBlock propertyBlock;

		[Header("Color")]	
		public Color color = Color.white;
		public float contrast = 1.0f;
		public float brightness;
		
		[Header("Max Wind Properties")]	
		public float maxSpeed = 139.57f;
		public float maxAmplitude = 0.7f;
		public Vector2 maxOffset = new Vector2(0.37f, 0);
		

	//Channel mask
        [Header("Channel Mask")]	
        public WindMaskChannel channel = ZaltaTia.WindMaskChannel.One;
		

        [Header("Idle Properties (no wind)")]	
		public float idleSpeed = 50;
		public float idleAmplitude = 0.1f;
        
        
        
    /// <summary>
    /// Assigning through the property re-applies every value at once; writing m_windStrength
    /// directly only changes the stored value.
    /// </summary>
    public float windStrength
    {
      get
      {
        return m_windStrength;  
      }
      set
      {
        m_windStrength = value;
        applyProperties();
      }
    }
    [Header("Wind strength if no wind buffer")]
    public float m_windStrength;
    
    
    [Header("Fade factor and Offset factor")]
    public float minAlpha;
    public float maxAlpha = 1.0f;
    public float lerpOffset;
    
    [Header("Phase and move dir")]
    public bool usePhaseBasedOnPosition;
    [DependsOnNot("usePhaseBasedOnPosition")]
    public float phaseOffset = 0.0f;
    [DependsOn("usePhaseBasedOnPosition")]
    public float phaseBasedOnPositionFactor = 1.0f;
    public bool useCustomMoveDir = false;
    [DependsOn("useCustomMoveDir")]
    public Vector2 customMoveDir;
    static readonly Vector2 constantSpriteMoveDir = new Vector2(1f,0);
		
		/// <summary>
		/// Applies directly only when no provider is set; with one, enabling sends nothing from
		/// here.
		/// </summary>
		protected override void OnEnable()
		{
			dummy_OnEnable();
            if (!propertyBlockProvider)
			applyProperties();
		}
        
        [Header("Sprite")]
        public bool useSprite;
        [DependsOn("useSprite")]
        public bool useSpriteCustomBounds = false;
        [DependsOn("useSpriteCustomBounds")]
        public Bounds spriteCustomBounds;

		[DependsOn("useSprite")]
        [Range(0f,1)] public float spriteAxisInversion = 0.0f;
        [DependsOn("useSprite")]
        [Range(0f,1)] public float spriteWeightInversion = 0.0f;
        
        
        
        
        public ZaltaTia.MaterialModifier.MaterialPropertyBlockProvider propertyBlockProvider;
        
        /// <summary>
        /// Chooses the route: a set provider gets a rebuild request, otherwise the block is filled
        /// and set on the renderers right away.
        /// </summary>
        void applyProperties()
        {
          if (propertyBlockProvider)
          {
            propertyBlockProvider.requestRebuild();
          }
          else
          {
            applyPropertyBlock();
          }
        }

        void applyPropertyBlock()
        {
          // Preconditions: renderers needs at least one entry, and with useSprite the first must
          // be a SpriteRenderer with a sprite, or the cast or sprite access throws.
          if (propertyBlock == null)
            propertyBlock = new SwingMaterialPropertyBlock(renderers[0]);
          propertyBlock.SetVector(ShaderID._SpeedAmplitudeOffsetXY, new Vector4(maxSpeed, maxAmplitude, maxOffset.x,maxOffset.y));
          propertyBlock.SetVector(ShaderID._SpeedAmplitudeIdle, new Vector4(idleSpeed, idleAmplitude,0,0));
          propertyBlock.SetVector(ShaderID._LerpColorLerpOffset, new Vector4(minAlpha, maxAlpha, lerpOffset,0));
          
          propertyBlock.SetFloat(ShaderID._Brightness, brightness);
          
          propertyBlock.SetColor(ShaderID._Color, color);
          propertyBlock.SetFloat(ShaderID._Contrast, contrast);
          
          
          
          propertyBlock.SetFloat(ShaderID._WindStrength, windStrength);
          
          propertyBlock.SetColor(ShaderID._ChannelMask,(Color)channel.getColorMask());
          
          // Position-based phase is world x times the factor: a bush at x 4 with factor 1 gets
          // phase 4, so bushes along x sway out of step; the position is read only when values are
          // applied.
          propertyBlock.SetFloat(ShaderID._PhaseOffset, usePhaseBasedOnPosition ? transform.position.x * phaseBasedOnPositionFactor : phaseOffset);
          
          // Sent relative to (1, 0): customMoveDir (1, 0) gives zero, the same as leaving the
          // option off, and (0, 1) gives (-1, 1).
          propertyBlock.SetVector(ShaderID._CustomMoveDir, useCustomMoveDir ? customMoveDir - constantSpriteMoveDir : Vector2.zero);
          
          if (useSprite)
          {
            var sr = (SpriteRenderer)renderers[0];
            propertyBlock.SetTexture(ShaderID._MainTex,sr.sprite.texture);
            // Bounds go out packed as (min.x, min.y, max.x, max.y); custom bounds replace the
            // sprite's own.
            var bounds = useSpriteCustomBounds ? spriteCustomBounds : sr.sprite.bounds;
            var min = bounds.min;
            var max = bounds.max;
            propertyBlock.SetVector(ShaderID._Bounds, new Vector4(min.x,min.y,max.x,max.y));
            
            propertyBlock.SetVector(ShaderID._SpriteFactorLerp, new Vector4(spriteAxisInversion,spriteWeightInversion,0,0));
          }
          
          for (int x = 0; x < renderers.Length; x++)
          {
            var r = renderers[x];
            r.SetPropertyBlock(propertyBlock.block);
          }
        }
        
         /// <summary>
         /// Writes the same values as applyPropertyBlock into the caller's block; the sprite
         /// renderer comes from the provider when one is set, and sprite values are skipped when it
         /// has no sprite.
         /// </summary>
         void ZaltaTia.MaterialModifier.IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
        {
          _block.SetVector(ShaderID._SpeedAmplitudeOffsetXY, new Vector4(maxSpeed, maxAmplitude, maxOffset.x,maxOffset.y));
          _block.SetVector(ShaderID._SpeedAmplitudeIdle, new Vector4(idleSpeed, idleAmplitude,0,0));
          _block.SetVector(ShaderID._LerpColorLerpOffset, new Vector4(minAlpha, maxAlpha, lerpOffset,0));
          
          _block.SetFloat(ShaderID._Brightness, brightness);
          
          _block.SetColor(ShaderID._Color, color);
          _block.SetFloat(ShaderID._Contrast, contrast);
          
          
          
          _block.SetFloat(ShaderID._WindStrength, windStrength);
          
          _block.SetColor(ShaderID._ChannelMask,(Color)channel.getColorMask());
          
          _block.SetFloat(ShaderID._PhaseOffset, usePhaseBasedOnPosition ? transform.position.x * phaseBasedOnPositionFactor : phaseOffset);
          
          _block.SetVector(ShaderID._CustomMoveDir, useCustomMoveDir ? customMoveDir - constantSpriteMoveDir : Vector2.zero);
          
          if (useSprite)
          {
            var sr = propertyBlockProvider ? propertyBlockProvider.spriteRenderer : ((SpriteRenderer)renderers[0]);
            if (sr.sprite)
            {
              _block.SetTexture(ShaderID._MainTex,sr.sprite.texture);
              var bounds = useSpriteCustomBounds ? spriteCustomBounds : sr.sprite.bounds;
              var min = bounds.min;
              var max = bounds.max;
              _block.SetVector(ShaderID._Bounds, new Vector4(min.x,min.y,max.x,max.y));
              
              _block.SetVector(ShaderID._SpriteFactorLerp, new Vector4(spriteAxisInversion,spriteWeightInversion,0,0));
            }
          }
          
          
        }
        
        /// <summary>
        /// Reported only through the interface: this modifier is not multi-season and may be hidden
        /// in the inspector.
        /// </summary>
        bool ZaltaTia.MaterialModifier.IMaterialModifier.isMultiSeason
        {
          get
          {
            return false;
          }
        }

        bool ZaltaTia.MaterialModifier.IMaterialModifier.allowHideInInspector
        {
          get
          {
            return true;
          }
        }
		
	}

}
