using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// Builds a ribbon's meshes into its mesh filters whenever the ribbon changes. Subclasses
    /// decide which segments make up each mesh in initSegments.
    /// </summary>
    public abstract class BaseRibbonRenderer : RibbonComponent
    {
        public MeshFilter[] meshFilters;
        public MeshRenderer[] meshRenderers;
        public RibbonNormalsMode generateNormalsMode;
        public bool generateColors;
        public RibbonTangentsMode tangentsMode;

        private RibbonMesh[] segments;

        /// <summary>
        /// Sway from tween nodes needs a ribbon that has them; otherwise the normal sway is used.
        /// </summary>
        public RibbonTangentsMode tangentsModeValidated
        {
            get
            {
                if (tangentsMode == RibbonTangentsMode.TweenNode && !(ribbon && ribbon.allowTweening))
                    return RibbonTangentsMode.TweenNormal;
                return tangentsMode;
            }
        }

        protected virtual bool needsColors { get { return generateColors; } }

        /// <summary>
        /// Fills one RibbonMesh per mesh filter, each already initialised on the ribbon.
        /// </summary>
        protected abstract void initSegments(RibbonMesh[] _segmentsArray);

        public void bake()
        {
            onSplineUpdate(SplineUpdateType.EditorBake);
        }

        public Mesh getMesh(int _index)
        {
            return meshFilters[_index].sharedMesh;
        }

        public void buildMeshes()
        {
            if (meshFilters == null || meshFilters.Length == 0)
                return;

            if (segments == null || segments.Length != meshFilters.Length)
                segments = new RibbonMesh[meshFilters.Length];

            if (!ribbon || !ribbon.isValid)
            {
                for (int i = 0; i < meshFilters.Length; i++)
                    (segments[i] ?? (segments[i] = new RibbonMesh())).clear(meshFilters[i].initSharedMesh());
                return;
            }

            for (int i = 0; i < segments.Length; i++)
            {
                // Slots that a subclass aliased to another mesh get their own back.
                if (segments[i] == null || (i > 0 && segments[i] == segments[0]))
                    segments[i] = new RibbonMesh();
                segments[i].init(ribbon);
            }

            initSegments(segments);

            // Every tangents mode writes its sway into the tangents, so they are always built.
            for (int i = 0; i < meshFilters.Length; i++)
                segments[i].build(meshFilters[i].initSharedMesh(), needsColors, true, true, false);
        }

        public override void onSplineUpdate(SplineUpdateType _updateType)
        {
            base.onSplineUpdate(_updateType);
            if (enabled)
                buildMeshes();
        }

        protected override void OnEnable()
        {
            dummy_OnEnable();
            buildMeshes();
        }
    }
}
