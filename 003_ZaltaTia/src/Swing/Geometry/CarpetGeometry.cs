using FarseerPhysics.Common;
using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// Carpet outlines as polygons, and their moves between local and world space. The transforms
    /// work in place and return the same list.
    /// </summary>
    public static class CarpetGeometry
    {
        /// <summary>
        /// The carpet's edge start points, in the carpet's local space.
        /// </summary>
        public static Vertices getPolygon(Carpet _carpet)
        {
            var polygon = new Vertices(_carpet.edgeCount);
            for (int i = 0; i < _carpet.edgeCount; i++)
                polygon.Add(_carpet.edges[i].pos);
            return polygon;
        }

        public static Vertices transform(Transform _transform, Vertices _vertices)
        {
            for (int i = 0; i < _vertices.Count; i++)
                _vertices[i] = (Vector2)_transform.TransformPoint((Vector2)_vertices[i]);
            return _vertices;
        }

        public static Vertices inverseTransform(Transform _transform, Vertices _vertices)
        {
            for (int i = 0; i < _vertices.Count; i++)
                _vertices[i] = (Vector2)_transform.InverseTransformPoint((Vector2)_vertices[i]);
            return _vertices;
        }
    }
}
