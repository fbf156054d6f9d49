/*
 * Rebuilds a BezierCurve43's edges from a spline: n nodes give n - 1 edges, with edge i copying
 * node i's bezierEdge curve.
 */
using Swing.Geometry;

namespace Swing {

    public static class BezierCurve43Extensions {

        public static void initFromSpline(this BezierCurve43 _this, Spline _spline) {

            SplineNode[] nodes = _spline.nodes;
            int edgeCount = nodes.Length - 1;

            ArrayExtensions.resizeNew(ref _this.edges, edgeCount);

            for (int i = 0; i < edgeCount; i++) {
                _this.edges[i].bezier = nodes[i].bezierEdge.bezier;
            }

        }

    }

}
