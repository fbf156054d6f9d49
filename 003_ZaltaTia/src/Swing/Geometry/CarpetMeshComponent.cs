/*
 * Builds a carpet spline's geometry into a MeshFilter's shared mesh, with subclasses filling it in
 * buildMesh(Mesh). Spline updates drive the rebuild: onSplineUpdate rebuilds for every update
 * type, except Init when MeshManager reports that a mesh is already present. Enabling and
 * disabling either toggle the filter's own GameObject or, when the filter sits on this object,
 * only its MeshRenderer.
 */
namespace Swing.Geometry
{
    using UnityEngine;

    public abstract class CarpetMeshComponent : CarpetComponent, ISplineMeshComponent
    {
        [SerializeField]
        private MeshFilter meshFilter;

        protected abstract string newMeshName { get; }

        protected abstract void buildMesh(Mesh _mesh);

        /// <summary>
        /// Runs the EditorBake update, which rebuilds when the component is enabled, then clears
        /// hideFlags on the resulting shared mesh.
        /// </summary>
        void ISplineMeshComponent.bake()
        {
            onSplineUpdate(SplineUpdateType.EditorBake);

            var m = meshFilter ? meshFilter.sharedMesh : null;
            if (m)
                m.hideFlags = HideFlags.None;
        }

        protected override void OnEnable()
        {
            dummy_OnEnable();
            setMeshFilterActive(true);
        }

        protected override void OnDisable()
        {
            dummy_OnDisable();
            setMeshFilterActive(false);
        }

        /// <summary>
        /// A filter on another GameObject is switched on or off as a whole, and SetActive runs only
        /// when the state differs.
        /// </summary>
        private void setMeshFilterActive(bool _active)
        {
            if (!meshFilter)
                return;

            var go = meshFilter.gameObject;
            if (go != gameObject)
            {
                if (go.activeSelf != _active)
                    go.SetActive(_active);
            }
            else
            {
                meshRenderer.enabled = _active;
            }
        }

        Mesh ISplineMeshComponent.getMesh(int _index)
        {
            return meshFilter.sharedMesh;
        }

        float ISplineMeshComponent.surfaceArea
        {
            get
            {
                // -1 here, as this component computes no area.
                return -1f;
            }
        }

        public override void onSplineUpdate(SplineUpdateType _updateType)
        {
            base.onSplineUpdate(_updateType);
            // A disabled component skips building, and this includes bake requests.
            if (!enabled)
                return;

            switch (_updateType)
            {
                case SplineUpdateType.Init:
                    {
                        // mesh = null value from unity deserializer if scene is not serialized
                        var mesh = meshFilter ? meshFilter.sharedMesh : null;
                        // At Init, an already present mesh, such as one kept with the scene, skips
                        // the build when MeshManager allows it. Every other update type falls
                        // through and rebuilds.
                        if (MeshManager.skipBuildMesh(this, mesh))
                            return;
                        break;
                    }
            }

            buildMesh();
        }

        private MeshRenderer meshRenderer
        {
            get { return meshFilter.GetComponent<MeshRenderer>(); }
        }

        private Mesh initMesh()
        {
            if (!meshFilter)
                return null;

            return meshFilter.initSharedMesh();
        }

        public Material sharedMaterial
        {
            get
            {
                if (!meshFilter)
                    return null;

                return meshRenderer.sharedMaterial;
            }

            set
            {
                if (meshFilter)
                    meshRenderer.sharedMaterial = value;
            }
        }

        /// <summary>
        /// Without a filter nothing is built, so buildMesh(Mesh) is only ever called with a filter
        /// present.
        /// </summary>
        private void buildMesh()
        {
            if (!meshFilter)
                return;

            var mesh = initMesh();
            buildMesh(mesh);
        }
    }
}
