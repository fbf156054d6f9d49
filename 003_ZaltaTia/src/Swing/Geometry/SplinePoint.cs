using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// A point of a spline: an edge (the node starting it) and a t on it. Values are read through
    /// the spline, so subclasses can reshape them.
    /// </summary>
    public struct SplinePoint
    {
        public readonly Spline spline;
        public readonly int edgeIndex;
        public readonly float edgeT;

        public SplinePoint(Spline _spline, int _edgeIndex, float _edgeT)
        {
            spline = _spline;
            edgeIndex = _edgeIndex;
            edgeT = _edgeT;
        }

        public SplinePoint(Spline _spline, float _distance)
        {
            spline = _spline;
            _spline.getEdgeTAtDistance(_distance, out edgeIndex, out edgeT);
        }

        public SplineNode node { get { return spline.nodes[edgeIndex]; } }
        public BezierEdge43Scaled edge { get { return node.bezierEdge; } }

        public Vector3 pos { get { return spline.internal_getPos(this); } }
        public Vector3 dir { get { return spline.internal_getDir(this); } }
        public Vector3 normal { get { return spline.internal_getNormal(this); } }
        public bool open { get { return spline.internal_getOpen(this); } }

        public float scale { get { return edge.scaleBezier.getPos(edgeT); } }
        public float curveDist { get { return edge.startDist + edge.getDistanceAtT(edgeT); } }
    }
}
