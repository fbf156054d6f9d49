using System;

namespace Swing.Geometry
{
    /// <summary>
    /// Why a spline's components are told to update.
    /// </summary>
    public enum SplineUpdateType
    {
        Init,
        ForceUpdate,
        CursorChange,
        EditorBake
    }

    /// <summary>
    /// How a node's tangents are kept when the spline is edited.
    /// </summary>
    public enum PointTangentMode
    {
        Linear,
        Smooth,
        Broken,
        Auto
    }

    /// <summary>
    /// Per side of a node. No flag at all means a linear, unsnapped side.
    /// </summary>
    [Flags]
    public enum EdgeTangentFlags
    {
        Smooth = 1,
        Snapped = 2,
        Auto = 4,
        IsReadOnly = 8
    }

    /// <summary>
    /// A position on a spline given as an edge and a t on it.
    /// </summary>
    [Serializable]
    public struct SplineBone
    {
        public int edgeIndex;
        public float edgeT;
    }

    /// <summary>
    /// A point on a spline sampled once: position, frame, scale and texture distance.
    /// </summary>
    public struct SplinePointBaked
    {
        public UnityEngine.Vector3 pos;
        public UnityEngine.Vector3 right;
        public UnityEngine.Vector3 up;
        public UnityEngine.Vector3 forward;
        public float scale;
        public float uvDist;
        public int edgeIndex;
        public float edgeT;
    }

    /// <summary>
    /// A component holding meshes built along a spline.
    /// </summary>
    public interface ISplineMeshComponent
    {
        void bake();
        UnityEngine.Mesh getMesh(int _index);
        float surfaceArea { get; }
    }
}
