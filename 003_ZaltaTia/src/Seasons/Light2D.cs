/*
 * Implements a 2D light that the render manager draws in front or back light passes; it also acts
 * as a material modifier. Season-dependent color, brightness and blend mode become shader
 * properties in one of two ways. Without a MaterialPropertyBlockProvider, they go on its own
 * SwingMaterialPropertyBlock, applied to the child renderers. With one, the light records the
 * active pass and asks that provider to rebuild. OnEnable picks the renderers and applies the
 * material for the current blend mode, Update advances the noise scroll, and render reapplies
 * values and material before drawing each renderer.
 */
using ZaltaTia.MaterialModifier;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    using MaterialPropertyBlockProvider = ZaltaTia.MaterialModifier.MaterialPropertyBlockProvider;

    public abstract class Light2D : BaseMonoBehaviour, IRenderLight, IMaterialModifier
    {
        [System.Serializable]
        public struct FlickerData
        {
            [System.Serializable]
            public struct Color
            {
                public float alphaDelta;
                public float speed;
                public float offset;
                /// <summary>
                /// Oscillates between 0 and alphaDelta: the sine in [-1, 1] is shifted to [0, 2]
                /// and halved. With alphaDelta 0.4 and a sine of 0 it gives 0.2. It runs on real
                /// time, so it keeps moving while the time scale is changed or zero.
                /// </summary>
                public float alphaFlicker
                {
                    get { return (Mathf.Sin(speed * Time.realtimeSinceStartup + offset) + 1f) * 0.5f * alphaDelta; }
                }
            }

            public Color color;
        }
        //	---------------------------------------------------------------------------
        public LightType type;
        public bool global;
        [DependsOn("global")]
        public bool onlyAffectBeneathLayers;
        public SeasonBlendMode seasonsBlendMode;
        public SeasonFloats seasonsBrightness;

        [DependsOn("useFront")]
        public SeasonColors seasonsColorFront = Color.white;
        [DependsOn("useBack")]
        public SeasonColors seasonsColorBack = Color.white;
        public SeasonFloats seasonsBrightnessMul = new SeasonFloats(1f);

        public Texture mainTexture;

        public Material additiveMaterial;
        public Material blendMaterial;

        public bool useNoise = false;
        public Texture noiseTexture;
        [Range(0f, 5f)]
        public float noiseScale;
        public float noiseAngle = 0.0f;
        [Range(0f, 10f)]
        public float noiseVelocity = 0f;
        /// <summary>
        /// Scroll direction for the noise, serialized but hidden from the inspector. Update scales
        /// it by noiseVelocity and the frame step.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private Vector2 noiseDir = Vector2.one;
        private float _attenuation = 1.0f;
        public float attenuation { get { return _attenuation; } set { _attenuation = value; } }
        private float _brightAttenuation = 1.0f;
        public float brightAttenuation { get { return _brightAttenuation; } set { _brightAttenuation = value; } }
        private Vector2 noiseOffset = Vector2.zero;
		/// <summary>
		/// Pass flag read by fillBlock, which receives no pass argument. render sets it just before
		/// asking the provider to rebuild.
		/// </summary>
		bool fillFrontBlockProvider;

		/// <summary>
		/// Animation hook: the getter reads only the spring front color, while the setter assigns
		/// the value to the whole front SeasonColors.
		/// </summary>
		public Color ANM_MonoColor
		{
			get {
				return seasonsColorFront.spring;
			}
			set {
				seasonsColorFront = value;
			}
		}

		public float ANM_MonoAlpha
		{
			get {
				return seasonsColorFront.spring.a;
			}
			// Writes the same alpha into all four seasons of both the front and the back colors,
			// so the getter, which reads spring front, matches after a set.
			set {
				seasonsColorFront.spring.a = value;
				seasonsColorFront.summer.a = value;
				seasonsColorFront.autumn.a = value;
				seasonsColorFront.winter.a = value;
				seasonsColorBack.spring.a = value;
				seasonsColorBack.summer.a = value;
				seasonsColorBack.autumn.a = value;
				seasonsColorBack.winter.a = value;
			}
		}
		public float ANM_MonoAlphaFront
		{
			get {
				return seasonsColorFront.spring.a;
			}
			set {
				seasonsColorFront.spring.a = value;
				seasonsColorFront.summer.a = value;
				seasonsColorFront.autumn.a = value;
				seasonsColorFront.winter.a = value;
			}
		}
		public float ANM_MonoAlphaBack
		{
			get {
				return seasonsColorBack.spring.a;
			}
			set {
				seasonsColorBack.spring.a = value;
				seasonsColorBack.summer.a = value;
				seasonsColorBack.autumn.a = value;
				seasonsColorBack.winter.a = value;
			}
		}

		/// <summary>
		/// Optional extra source of properties. applyPropertyBlock calls it after the built-in
		/// values; fillBlock does not use it.
		/// </summary>
		public IMaterialPropertyBlockFeeder materialPropertyFeeder { get; set; }

		public MaterialPropertyBlockProvider propertyBlockProvider;
        private Renderer[] meshRendererArray;
        private SwingMaterialPropertyBlock propertyBlock;
        private RenderElementData<IRenderLight> renderElement;

        public bool isStatic;
        public bool useFlickering;
        [DependsOn("useFlickering")]
        public FlickerData flicker;


        //	----------------------------------------------------------------------
        protected override void OnEnable()
        {
            base.dummy_OnEnable();

            renderElement.onEnable(this);

            // With a provider, its renderers are reused and its block supplies the properties.
            // Without one, every child renderer, inactive ones included, is collected and the
            // first one seeds the local block.
            if (propertyBlockProvider)
            {
                //	no need to build an instance block in this case
                meshRendererArray = propertyBlockProvider.renderers;
            }
            else
            {
                meshRendererArray = GetComponentsInChildren<Renderer>(true);
                propertyBlock = new SwingMaterialPropertyBlock(meshRendererArray[0]);
            }

            // applyBlendMode reads fallback materials from Manager.data, so it is skipped here
            // when that is missing; render applies the blend mode again on every draw.
            if (!Manager.data)
                return;

            applyBlendMode();
        }

        protected override void OnDisable()
        {
            base.dummy_OnDisable();

            renderElement.onDisable(this);
        }

        protected override void OnTransformParentChanged()
        {
            base.dummy_OnTransformParentChanged();

            renderElement.onTransformParentChanged(this);
        }

        protected override void Update()
        {
            base.dummy_Update();

            if (useNoise)
            {
                // Outside play mode a fixed step of 0.16 is used per Update instead of deltaTime.
                // Example: noiseDir (1, 1), noiseVelocity 2 and a step of 0.02 add (0.04, 0.04) to
                // the offset.
                float dt = Application.isPlaying ? Time.deltaTime : 0.16f;
                noiseOffset += noiseDir * noiseVelocity * dt;
            }

        }

        #region IRenderElement implementation
        Transform IRenderElement.sortingTransform
        {
            get { return transform; }
            set { }
        }

        void IRenderElement.render(RenderContext _context)
        {
            bool frontLight = _context.pass == RenderPass.FrontLight;

            // Front lights draw only in the FrontLight pass and Back lights only in the other
            // passes. Any other type falls through and draws in every pass.
            switch (type)
            {
                case LightType.Front: if (!frontLight) return; break;
                case LightType.Back: if (frontLight) return; break;
            }

            if(propertyBlockProvider)
            {
                // Set before requestRebuild because the provider's rebuild calls fillBlock on its
                // modifiers. If this light is among them, fillBlock reads this flag to pick the
                // front or the back colors.
                fillFrontBlockProvider = frontLight;
                propertyBlockProvider.requestRebuild();
            }
            else
            {
                applyPropertyBlock(frontLight);
            }
            
            // Reapplied on every draw, so a seasonal change of seasonsBlendMode takes effect
            // without re-enabling the light.
            applyBlendMode();

            for (int i = 0, count = meshRendererArray.Length; i < count; i++)
            {
                Renderer r = meshRendererArray[i];
                _context.render(r);
            }
        }

        private bool isVisible
        {
            get
            {
                // True as soon as any renderer passes the frustum test; with no renderers the
                // light is culled by cullAndSort.
                for (int i = 0, count = meshRendererArray.Length; i < count; i++)
                {
                    Renderer mr = meshRendererArray[i];
                    if(FrustumCulling.isVisible(mr))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void applyPropertyBlock(bool _frontLight)
        {
            Vector2 noiseScaleOff = new Vector2(noiseScale, noiseScale);
            // propertyBlock stays null when OnEnable took the provider path, so the block is
            // created here from the first renderer on its first direct use.
            if (propertyBlock == null)
            {
                propertyBlock = new SwingMaterialPropertyBlock(meshRendererArray[0]);
            }
            Color col = _frontLight ? seasonsColorFront.target : seasonsColorBack.target;
            if (useFlickering)
            {
                // Flicker only raises alpha before clamping. With alpha 0.9 and a flicker of 0.3
                // the sum 1.2 is clamped to 1.
                col.a = Mathf.Clamp01(col.a + flicker.color.alphaFlicker);
            }
            propertyBlock.SetColor(ShaderID._Color, col);
            propertyBlock.SetFloat(ShaderID._BrightnessMul, seasonsBrightnessMul.target);
            propertyBlock.SetFloat(ShaderID._BrightnessAdd, seasonsBrightness.target);
            propertyBlock.SetFloat(ShaderID._LightAttenuation, attenuation);
            propertyBlock.SetFloat(ShaderID._BrightAttenuation, brightAttenuation);

            if (mainTexture)
            {
                propertyBlock.SetTexture(ShaderID._MainTex, mainTexture);
            }

            if (useNoise)
            {
                if (noiseTexture)
                {
                    propertyBlock.SetTexture(ShaderID._NoiseTex, noiseTexture);
                }

                // Packs the uniform noise scale together with the offset that Update accumulates.
                propertyBlock.SetVector(ShaderID._NoiseScaleAndOffset, noiseScaleOff.concat(noiseOffset));
            }

            // The feeder runs after all built-in values, so anything it sets overrides them.
            if(materialPropertyFeeder != null)
            {
                materialPropertyFeeder.feed(propertyBlock);
            }

            for (int i = 0, count = meshRendererArray.Length; i < count; i++)
            {
                Renderer mr = meshRendererArray[i];
                // Each renderer receives the Unity block wrapped by the
                // SwingMaterialPropertyBlock.
                mr.SetPropertyBlock(propertyBlock.block);
            }
        }

        private void applyBlendMode()
        {
            Material sharedMat;

            // Additive and Blend use the light's own material when one is assigned and the shared
            // one from Manager.data otherwise. Any other mode falls back to the shared blend
            // material.
            switch (seasonsBlendMode.target)
            {
                case BlendMode.Additive: sharedMat = additiveMaterial != null ? additiveMaterial : Manager.data.render.lightAdditive; break;
                case BlendMode.Blend: sharedMat = blendMaterial != null ? blendMaterial : Manager.data.render.lightBlend; break;
                default: sharedMat = Manager.data.render.lightBlend; break;
            }


            for (int i = 0, count = meshRendererArray.Length; i < count; i++)
            {
                Renderer mr = meshRendererArray[i];
                mr.sharedMaterial = sharedMat;
            }
        }

        void IRenderElement.preCull(out Bounds _bounds, out RenderFlags _flags)
        {
            // The bounds cover all of the light's renderers, and isStatic adds the Static flag.
            _bounds = BoundsExtensions.computeBounds(meshRendererArray);
            _flags = RenderFlags.Default;
            if (isStatic) _flags |= RenderFlags.Static;
        }

        bool IRenderElement.cullAndSort(out long _sortingWeight)
        {
            if (isVisible)
            {
                _sortingWeight = RenderManager.computeSortingWeight(transform, 0);
                return true;
            }

            _sortingWeight = 0;
            return false;
        }
        #endregion

        #region IRenderLight implementation
        /// <summary>
        /// Writes the same values as applyPropertyBlock into the provider's block, minus the feeder
        /// and the SetPropertyBlock calls, because the provider pushes the block to its renderers
        /// itself.
        /// </summary>
        void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
        {
            Vector2 noiseScaleOff = new Vector2(noiseScale, noiseScale);

            Color col = fillFrontBlockProvider ? seasonsColorFront.target : seasonsColorBack.target;
            if (useFlickering)
            {
                col.a = Mathf.Clamp01(col.a + flicker.color.alphaFlicker);
            }
            _block.SetColor(ShaderID._Color, col);
            _block.SetFloat(ShaderID._BrightnessMul, seasonsBrightnessMul.target);
            _block.SetFloat(ShaderID._BrightnessAdd, seasonsBrightness.target);
            _block.SetFloat(ShaderID._LightAttenuation, attenuation);
            _block.SetFloat(ShaderID._BrightAttenuation, brightAttenuation);

            if (mainTexture)
            {
                _block.SetTexture(ShaderID._MainTex, mainTexture);
            }

            if (useNoise)
            {
                if (noiseTexture)
                {
                    _block.SetTexture(ShaderID._NoiseTex, noiseTexture);
                }

                _block.SetVector(ShaderID._NoiseScaleAndOffset, noiseScaleOff.concat(noiseOffset));
            }
        }

        /// <summary>
        /// Always true, so a MaterialPropertyBlockProvider holding this light registers with the
        /// season manager and rebuilds when the season changes.
        /// </summary>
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

        bool IRenderLight.global
        {
            get { return global; }
        }

        bool IRenderLight.globalOnlyAffectBeneathLayers
        {
            get { return onlyAffectBeneathLayers; }
        }

        /// <summary>
        /// Follows the blend mode of the current season target, matching the material
        /// applyBlendMode picks.
        /// </summary>
        bool IRenderLight.additive
        {
            get { return seasonsBlendMode.target == BlendMode.Additive; }
        }
        #endregion
    }
}
