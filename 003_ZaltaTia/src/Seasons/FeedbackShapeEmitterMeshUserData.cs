using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Used to share mesh/mesh transform instance to shape emitter requesters 
    /// </summary>
    public abstract class FeedbackShapeEmitterMeshUserData : BaseMonoBehaviour
    {

        [SerializeField]
        private MeshFilter                  meshFilter;
        /// <summary>
        /// sharedMesh is the asset itself, not a copy; both properties need meshFilter assigned.
        /// </summary>
        public Mesh                         emitterMesh { get { return meshFilter.sharedMesh; } }
        public Transform                    emitterMeshTransform { get { return meshFilter.transform; } }

    }
}
