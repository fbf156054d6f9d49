using UnityEngine;

namespace Swing.Geometry
{
    /// <summary>
    /// A spline read as a polygon in its local XY plane: one straight edge from each node to the
    /// next, with the normals and extrusion directions at the corners.
    /// </summary>
    public abstract class Carpet : Spline
    {
        /// <summary>
        /// The edge starting at a node. dir0 and normal0 belong to the edge ending there.
        /// </summary>
        public class Edge
        {
            public Vector2 pos;
            public Vector2 dir;
            public Vector2 normal;
            public float length;
            public Vector2 dir0;
            public Vector2 normal0;
            /// <summary>
            /// The unit bisector of normal0 and normal.
            /// </summary>
            public Vector2 cornerNormal;
            /// <summary>
            /// Along cornerNormal, long enough that moving by it offsets both edges by 1.
            /// </summary>
            public Vector2 extrusionVector;
            public bool open;
        }

        /// <summary>
        /// edgeCount edges, plus one more at the end: the first edge again on a closed carpet, the
        /// last node on an open one, so edges[i + 1] can always be read.
        /// </summary>
        public Edge[] edges;

        public int edgeCount { get; private set; }

        protected override void updateNodes()
        {
            base.updateNodes();

            int count = nodes.Length;
            edgeCount = closePolyline ? count : count - 1;
            if (edges == null || edges.Length != edgeCount + 1)
                edges = new Edge[edgeCount + 1];

            for (int i = 0; i < count; i++)
            {
                var e = edges[i] ?? (edges[i] = new Edge());
                if (i == edgeCount)
                    break;
                Vector2 p0 = nodes[i].pos;
                Vector2 p1 = nodes[(i + 1) % count].pos;
                e.pos = p0;
                e.dir = (p1 - p0).normalized(out e.length);
                e.normal = e.dir.perpendicular();
                e.open = nodes[i].open;
            }

            if (closePolyline)
            {
                edges[edgeCount] = edges[0];
            }
            else
            {
                // The extra slot of an open carpet sits on the last node, keeping the last edge's
                // direction.
                var last = edges[edgeCount];
                var prev = edges[edgeCount - 1];
                last.pos = nodes[count - 1].pos;
                last.dir = prev.dir;
                last.normal = prev.normal;
                last.length = 0f;
                last.open = true;
            }

            for (int i = 0; i <= edgeCount; i++)
            {
                var e = edges[i];
                Edge p = i > 0 ? edges[i - 1] : (closePolyline ? edges[edgeCount - 1] : e);
                e.dir0 = p.dir;
                e.normal0 = p.normal;
                Vector2 bisector = e.normal0 + e.normal;
                e.cornerNormal = bisector.sqrMagnitude > 1e-8f ? bisector.normalized : e.normal;
                // The miter grows as the corner sharpens; a fold back on itself is capped.
                float cos = Mathf.Max(Vector2.Dot(e.cornerNormal, e.normal), 0.1f);
                e.extrusionVector = e.cornerNormal / cos;
            }
        }
    }
}
