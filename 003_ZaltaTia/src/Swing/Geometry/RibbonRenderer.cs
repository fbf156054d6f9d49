/*
 * Extrudes a mesh along the whole spline and shows the part up to the ribbon's lengthCursor.
 * initStrip copies the serialized settings into a strip params object that is created once and
 * kept, then computes the strip's segments. It uses UV info from the texture definition, or
 * textureRatio when there is none. initSegments cuts the visible part and puts the same mesh in
 * every slot. The renderer joins the Manager's per-frame update only while a tint or UV scroll is
 * set, and then pushes the colour and an accumulating texture offset to its mesh renderers.
 */
using System;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine;
using UnityEngine.Serialization;

namespace Swing.Geometry
{
    /// <summary>
    /// Generates an extrusion along a spline.
    /// </summary>
    public abstract class RibbonRenderer : BaseRibbonRenderer, ISplineMeshComponent, ZaltaTia.Seasons.IUpdatable
    {
        public float width = 1;
        [ValidatorRange(0.001f, float.PositiveInfinity)]
        public float tessellationLength = 1;
        [ValidatorRange(1, 32)]
        public int tessellationY = 2;
        public float extrusionOffset;

        [TextureDefinition]
        [Space(5)]
        public SeasonTextureDefinition textureDefinition;

        [ValidatorRange(0.01f, float.PositiveInfinity)]
        [FormerlySerializedAs("tileLength")]
        [VisibleOnNot("hasDefinition")]
        public float textureRatio = 2;

        [ValidatorRange(0, 8)]
        public int tileSnap;

        [Tooltip("Stretch the texture, regardless of its actual ratio.")]
        public float stretchMultiplier = 1;

        [Space(5)]
        public bool use3dNormals;

        [VisibleOn("hasDefinition", false)]
        [Tooltip("Change the parts used, regardless of the actual texture's type")]
        public RibbonTextureType overrideType = RibbonTextureType.None;

        public RibbonExtrusionProfile extrusionProfile;

        [ValidatorRange(0f, float.PositiveInfinity)]
        public float fadeInLength;

        [ValidatorRange(0f, float.PositiveInfinity)]
        public float fadeOutLength;

        public bool attachToTip = true;

        [Tooltip("Reduce this to cut away blank space in the tiling part")]
        [Range(0f, 1f)]
        [FormerlySerializedAs("mainWidthRatio")]
        public float tileWidthRatio = 1;

        [Space(5)]
        [ColorAlpha]
        public Color color = Color.white;

        [Label("Fade On Y")]
        public RibbonAlphaProfile yAlphaProfile;

        /// <summary>
        /// Kept between rebuilds. Its params object is made on the first initStrip and refilled
        /// after that.
        /// </summary>
        private readonly RibbonMeshStrip strip = new RibbonMeshStrip();

        [Tooltip("UV scrolling is only available for tile-only ribbons.")]
        [DependsOn("allowUvScroll", DependsOnAttribute.Mode.Disable, false, false)]
        public Vector2 uvScroll;

        [DependsOn("allowUvScroll", DependsOnAttribute.Mode.Disable, false, false)]
        [Tooltip("UV scrolling is only available for tile-only ribbons.")]
        public Vector2 uvStartOffset;
        /// <summary>
        /// Running scroll offset, decreased by uvScroll per second. With uvScroll (0.5, 0), the
        /// offset moves by -0.5 in U every second.
        /// </summary>
        private Vector2 uvOffset;

        /// <summary>
        /// Records whether this renderer is registered, so it does not register or unregister
        /// twice.
        /// </summary>
        [NonSerialized]
        private bool registerUpdate;
        /// <summary>
        /// True with no texture definition, or with a TileOnly or Stretched one. Here it only
        /// drives the DependsOn attributes on the scroll fields.
        /// </summary>
        private bool allowUvScroll { get {return !this.textureDefinition || this.textureDefinition.ribbonType == RibbonTextureType.TileOnly || this.textureDefinition.ribbonType == RibbonTextureType.Stretched;} }

        protected override bool needsColors { get {return this.generateColors || this.fadeInLength  > 0.001f || this.fadeOutLength  > 0.001f || this.yAlphaProfile.needsColors;} }

        /// <summary>
        /// The ratio passed on is the texture ratio times width times stretchMultiplier, for
        /// example 2 × 1 × 1 = 2. Only the definition path applies overrideType.
        /// </summary>
        private RibbonTextureInfo getUvInfo()
        {
            if (this.textureDefinition)
            {
                RibbonTextureInfo uvInfo = RibbonTextureInfo.get(this.textureDefinition.ribbonType, this.textureDefinition.ratio * this.width * this.stretchMultiplier);
                uvInfo.overrideType(this.overrideType);
                return uvInfo;
            }
            return RibbonTextureInfo.get(RibbonTextureType.TileOnly, this.textureRatio * this.width * this.stretchMultiplier);
        }

        /// <summary>
        /// The strip always spans from 0 to the ribbon's full length. Cutting to the visible part
        /// happens later, in initSegments.
        /// </summary>
        private void initStrip()
        {
            RibbonMeshParams meshParams = this.strip.data ?? (this.strip.data = new RibbonMeshParams());
            meshParams.extrusionWidth = this.width;
            meshParams.extrusionOffset = this.extrusionOffset;
            meshParams.extrusionProfile = this.extrusionProfile;
            meshParams.use3dNormals = this.use3dNormals;
            meshParams.normalsMode = this.generateNormalsMode;
            meshParams.tangentsMode = this.tangentsModeValidated;
            meshParams.tessellationLength = this.tessellationLength;
            meshParams.tessellationY = this.tessellationY;
            meshParams.fadeInLength = this.fadeInLength;
            meshParams.fadeOutLength = this.fadeOutLength;
            meshParams.yAlphaProfile = this.yAlphaProfile;
            meshParams.attachToTip = this.attachToTip;
            meshParams.tileSnap = this.tileSnap;
            meshParams.tileWidthRatio = this.tileWidthRatio;
            this.strip.startDist = 0;
            this.strip.endDist = this.ribbon.totalLength;
            this.strip.computeInitialSegments(this.ribbon, this.getUvInfo());
        }

        protected override void initSegments(RibbonMesh[] _segmentsArray)
        {
            this.initStrip();
            RibbonMesh segments = _segmentsArray[0];
            // Segments are built only up to the visible distance. For example, a totalLength of 10
            // with lengthCursor 0.5 shows up to 5.
            this.strip.computeCurrentSegments(segments, 0, this.ribbon.totalLength * this.ribbon.lengthCursor);
            // Every other slot points to the same RibbonMesh object as slot 0, not to a copy.
            for (int i = 1; i < _segmentsArray.Length; i++)
            {
                _segmentsArray[i] = segments;
            }
            // Visible length times width, ignoring the extrusion profile. For example, 10 × 0.5 ×
            // 1 = 5.
            this.surfaceArea = this.ribbon.totalLength * this.ribbon.lengthCursor * this.width;
        }

        public float surfaceArea { get; private set; }

        float ISplineMeshComponent.surfaceArea { get { return this.surfaceArea; } }

        public bool skipColor { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Joins the per-frame update only if a tint or scroll is set when the component is
            // enabled.
            if (this.shouldUpdateColor || this.shouldUpdateUvScroll)
                this.updateRegister(true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.updateRegister(false);
        }

        protected override void OnDestroy()
        {
            base.dummy_OnDestroy();
            this.updateRegister(false);
        }

        /// <summary>
        /// Does nothing when the state would not change. It also does nothing when no update
        /// manager exists, and then leaves the flag unchanged so a later call can try again.
        /// </summary>
        public void updateRegister(bool _registered)
        {
            if (_registered == this.registerUpdate)
                return;
            if (!ZaltaTia.Seasons.Manager.update)
                return;
            this.registerUpdate = _registered;
            if (_registered)
            {
                ZaltaTia.Seasons.Manager.update.register(this, UpdateMode.EveryFrame);
                // When this frame's update pass has already run, the tint and scroll are applied
                // at once instead of waiting for the next frame.
                if (ZaltaTia.Seasons.Manager.update.updateAlreadyDoneForThisFrame)
                    this.updateColorAndScroll();
            }
            else
            {
                ZaltaTia.Seasons.Manager.update.unregister(this, UpdateMode.EveryFrame);
            }
        }

        /// <summary>
        /// White counts as no tint, and skipColor turns tinting off.
        /// </summary>
        private bool shouldUpdateColor { get { return !this.skipColor && this.color != Color.white; } }

        private bool shouldUpdateUvScroll { get { return this.uvScroll != Vector2.zero || this.uvStartOffset != Vector2.zero; } }

        void ZaltaTia.Seasons.IUpdatable.update()
        {
            this.updateColorAndScroll();
        }

        private void updateColorAndScroll()
        {
            // With no mesh renderers, nothing is applied and uvOffset does not advance.
            bool hasRenderer = !this.meshRenderers.isNullOrEmpty();
            if (!hasRenderer)
                return;
            if (this.shouldUpdateColor)
            {
                foreach (MeshRenderer meshRenderer in this.meshRenderers)
                {
                    meshRenderer.setColor(this.color);
                }
            }
            if (this.shouldUpdateUvScroll)
            {
                // Scaled by Time.deltaTime, so the scroll speed does not depend on frame rate.
                // uvStartOffset is added on top and is not accumulated.
                this.uvOffset -= this.uvScroll * Time.deltaTime;
                foreach (MeshRenderer meshRenderer in this.meshRenderers)
                {
                    meshRenderer.setMainTextureOffset(this.uvOffset + this.uvStartOffset);
                }
            }
        }
    }
}
