/*
 * Fills a MaterialPropertyBlock with the spirit dome shader's parameters, all taken from the
 * serialized fields below, so each renderer can override the material without changing the shared
 * asset. The texture is only written when one is assigned, while every other property is written
 * on each fill. It also reports itself as multi-season and as hideable in the inspector.
 */
using ZaltaTia.MaterialModifier;
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    [MaterialModifier("Spirit Dome", 108)]
    [DisallowMultipleComponent]
    public abstract class SpiritDomeModifier : BaseKnownMaterialModifier, IMaterialModifier
    {
        void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
        {
            // With no texture assigned, _MainTex is left out of the block, so the material's own
            // texture stays in effect.
            if (mainTexture)
            {
                _block.SetTexture(ShaderID._MainTex, mainTexture);
            }
            
            _block.SetColor(ShaderID._Color, color.target.a(colorAlphaFactor));
            // Packs the reveal sphere into one vector, with the centre in xyz and the radius in w.
            _block.SetVector(ShaderID._RevealPos3Radius, new Vector4(revealPos.x
                                                                   , revealPos.y
                                                                   , revealPos.z
                                                                   , revealRadius));
            // Influence blends the alpha range from (1,1) toward the configured range: with the
            // defaults (0.4, 1.0), influence 0 gives (1, 1), 0.5 gives (0.7, 1.0) and 1 gives
            // (0.4, 1.0); w is unused and set to 0.
            _block.SetVector(ShaderID._RevealMinMaxAlphaScaleZ, new Vector4(Mathf.Lerp(1.0f, revealMinMaxAlpha.min, revealInfluence)
                                                                          , Mathf.Lerp(1.0f, revealMinMaxAlpha.max, revealInfluence)
                                                                          , revealPosScaleZ
                                                                          , 0.0f));
            // Packs the bump range into xy, the speed into z and the border fade into w.
            _block.SetVector(ShaderID._DomeParams, new Vector4(bumpAmplitude.min,
                                                                  bumpAmplitude.max,
                                                                  bumpSpeed,
                                                                  borderFade));
            // Both scroll fields share the single _UvScroll vector, which is why both are labelled
            // with that property.
            _block.SetVector(ShaderID._UvScroll  , uvScroll1.concat(uvScroll2));
            // Uses Unity's _ST layout, tiling in xy and offset in zw, so the default (1,1,0,0)
            // leaves UVs unchanged.
            _block.SetVector(ShaderID._MainTex_ST, uvScale);
        }
        
        bool IMaterialModifier.isMultiSeason
        {
            get
            {
                return true;
            }
        }
        bool IMaterialModifier.allowHideInInspector
        {
            get
            {
                return true;
            }
        }

        [Label("Main Color", "_Color")]
        [SerializeField]
        private SeasonColors color = Color.white;
        
        [Label("Global Alpha Factor")]
        [Range(0, 5)]
        [SerializeField]
        private float colorAlphaFactor = 1.0f;
        
        [Label("Main Texture", "_MainTex")]
        [SerializeField]
        private Texture mainTexture;
        
        [Label("Reveal Position")]
        [SerializeField]
        public Vector3 revealPos;
        
        [Label("Reveal Radius")]
        [SerializeField]
        public float revealRadius = 0.1f;
        
        [Label("Reveal Min Max Alpha")]
        [SerializeField]
        public FloatRange revealMinMaxAlpha = new FloatRange(0.4f, 1.0f);
        
        /// <summary>
        /// Serves only as the blend factor for the reveal alpha range.
        /// </summary>
        [Label("Reveal Influence")]
        [Range(0, 1)]
        [SerializeField]
        public float revealInfluence = 1.0f;
        
        [Label("Reveal Pos Z Scale")]
        [Range(0, 1)]
        [SerializeField]
        public float revealPosScaleZ = 0.1f;
        
        [Range(0, 1)]
        [SerializeField]
        [Label("Border Fade")]
        public float borderFade = 0.2f;
        
        [Label("Bump Amplitude")]
        [SerializeField]
        public FloatRange bumpAmplitude = new FloatRange(0.08f, 0.2f);
        
        [Label("Bump Speed")]
        [SerializeField]
        public float bumpSpeed = 1.0f;

        [Label("UV Scroll 1", "_UvScroll")]
        [SerializeField]
        private Vector2 uvScroll1 = default(Vector2);

        [Label("UV Scroll 2", "_UvScroll")]
        [SerializeField]
        private Vector2 uvScroll2 = default(Vector2);
        
        [Label("UV Scale", "_MainTex_ST")]
        [SerializeField]
        private Vector4 uvScale = new Vector4(1, 1, 0, 0);
    }
}
