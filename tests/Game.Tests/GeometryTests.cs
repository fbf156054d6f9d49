/*
 * Checks the shared geometry code. A two-edge Bezier curve maps distances to edge positions and
 * back. A closed square carpet gets its length, wraps its edge list and extrudes a corner inward.
 * The angle helpers wrap angles, and a node's up vector rolls with its angle.
 */
using Swing;
using Swing.Geometry;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class GeometryTests
    {
        /// <summary>
        /// The empty subclass only gives the test a Carpet type to add as a component.
        /// </summary>
        private class SquareCarpet : Carpet
        {
        }

        [Fact]
        public void bezierCurveMapsADistanceToItsEdgeAndBack()
        {
            // The edges run from 0 to 3 and from 3 to 7, so the total length is 7 and the second
            // edge is 4 long.
            BezierCurve41 curve = new BezierCurve41 { edges = new[] { new BezierEdge41(Bezier41.linear(0f, 3f)), new BezierEdge41(Bezier41.linear(3f, 7f)) } };

            // The curve is sampled before any distance lookup. Distance 5 is 2 into the second
            // edge, which is t = 0.5.
            curve.sample(8);
            BezierPoint41 point = curve.atDistance(5f);

            Assert.Equal(7f, curve.length, 4);
            Assert.Equal(1, point.edgeIndex);
            Assert.Equal(0.5f, point.edgeT, 4);
            Assert.Equal(5f, point.edge.getPosAtT(point.edgeT), 4);
            Assert.Equal(5f, curve.getDistanceAtEdgeT(1, 0.5f), 4);
        }

        [Fact]
        public void closedCarpetHasMiteredCornersAndTheSplineItsLength()
        {
            EngineLoop.Reset();
            GameObject go = new GameObject("carpet");
            go.SetActive(false);
            SquareCarpet carpet = go.AddComponent<SquareCarpet>();
            carpet.closePolyline = true;
            // A 2 by 2 square, so its perimeter is 8 and each edge is 2 long.
            carpet.nodes = new[] { new SplineNode(), new SplineNode { pos = new Vector3(2f, 0f, 0f) }, new SplineNode { pos = new Vector3(2f, 2f, 0f) }, new SplineNode { pos = new Vector3(0f, 2f, 0f) } };

            // The edges are built when the object activates, so they are read only after this
            // call.
            go.SetActive(true);
            CarpetOutline.Edge corner = new CarpetOutline.Edge(carpet.edges[1]);

            Assert.Equal(8f, carpet.totalLength, 4);
            Assert.Equal(4, carpet.edgeCount);
            // Because the outline is closed, index 4 wraps back to the first edge.
            Assert.Same(carpet.edges[0], carpet.edges[4]);
            Assert.Equal(2f, corner.length, 4);
            // Edge 1 runs from (2,0) to (2,2); the point one unit in from it is the square's
            // centre, (1,1).
            Assert.True(Vector2.Distance(new Vector2(1f, 1f), corner.getExtrudedPoint(1f)) < 1e-4f);
            // Distance 5 is the first two edges (2 + 2) plus 1 along the top edge from (2,2),
            // which reaches (1,2).
            Assert.True(Vector3.Distance(new Vector3(1f, 2f, 0f), carpet.getPosAtDistance(5f)) < 1e-4f);
        }

        [Fact]
        public void anglesWrapToTheShortWayAndRollTheNodeUp()
        {
            // The tangent lies along x and the roll angle is π/2, so the node's up vector turns
            // from y toward z.
            SplineNode node = new SplineNode { rightTan = new Vector3(1f, 0f, 0f), angle = new Angle(Mathf.PI * 0.5f) };

            node.initBezier(new SplineNode { pos = new Vector3(1f, 0f, 0f) });

            Assert.Equal(Mathf.PI, Math2d.wrapAngle(3f * Mathf.PI), 4);
            // The direct delta from -3 to 3 is 6, which is more than π, so the short way is 6 -
            // 2π, about -0.28.
            Assert.Equal(6f - 2f * Mathf.PI, Math2d.getShortestAngleDelta(-3f, 3f), 4);
            // wrapAngle2Pi gives a result in [0, 2π), so -π/2 becomes 3π/2.
            Assert.Equal(1.5f * Mathf.PI, Math2d.wrapAngle2Pi(-0.5f * Mathf.PI), 4);
            Assert.Equal(0f, node.up.y, 4);
            Assert.Equal(1f, node.up.z, 4);
        }
    }
}
