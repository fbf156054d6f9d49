/*
 * Looks for a chain edge, on another fixture or a non-adjacent edge of the same chain, whose
 * vertex lies within 0.05 units of a given point, so a StickEdge corner can be joined across
 * separate chains. castWeldEdge copies its arguments into static fields, resets the match count
 * and runs a zero-length circle shape cast at the point. The callback reads those fields to test
 * each candidate and records the first one close enough. Because all state is static, calls must
 * not overlap or nest.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Swing.Farseer.Stick
{
    internal static class EdgeWeldUtility
    {
        private const float maxWeldDistance = 0.05f;
        /// <summary>
        /// Squared once so the callback can compare squared distances: 0.05 × 0.05 = 0.0025.
        /// </summary>
        private const float maxWeldDistanceSqr = maxWeldDistance*maxWeldDistance;

        /// <summary>
        /// The circle radius equals the weld distance, and each call sets start and end to the same
        /// point, so the cast only tests what lies around that point.
        /// </summary>
        private static ShapeCastParams castParams = new ShapeCastParams(CollisionGroup.All)
        {
            shape = new CircleShape(maxWeldDistance, 0f),
            callback = shapeCastOtherFixtureCallback,
            includeOverlappedShape = true
        };

        private static int count;
        private static StickEdge edge;
        private static Vector2 point;
        private static bool forward;
        private static EdgeWeldResult edgeWeldResult;

        //try to weld _point to another fixture, using a sensor
        //a valid candidate must be found, otherwise the function will return false
        public static bool castWeldEdge(StickEdge _edge, Vector2 _point, bool _forward, out EdgeWeldResult _result)
        {
            edge = _edge; 
            point = _point; 
            forward = _forward; 
            count = 0;

            castParams.depth = 0f;
            castParams.startPos = _point;
            castParams.endPos = _point;
            ShapeCastResult castResult = PhysicsWorld.collision.shapeCast(ref castParams);

            // Copies out whatever the callback recorded; when nothing matched it is the default
            // value left by the previous reset.
            _result = edgeWeldResult;
            
            // Reset the shared result and drop the edge reference before the next call.
            edgeWeldResult = new EdgeWeldResult();
            edge = null;
            return castResult.success;
        }

        private static bool shapeCastOtherFixtureCallback(Fixture _fixture, int _childIndex)
        {
            //break raycast when we find the first closest fixture
            if (count > 0)
                return false;
            
            //ignore non chain shapes and the same fixture
            if (_fixture.Shape.ShapeType != ShapeType.Chain) return false;
            // The edge itself and its immediate neighbours in the same chain share its vertices,
            // so they would always match and are skipped.
            if (_fixture == edge.fixture && edge.isNeighbor (_childIndex)) return false;
            
            //ignore edges other than asked forward
            ChainEdge otherEdge = new ChainEdge(_fixture, _childIndex);
            // Only the candidate vertex picked by the opposite of forward is compared, so a
            // forward weld and a backward weld look at opposite ends of the other edge.
            Vector2 otherPoint = otherEdge.getVertex(!forward);
            // E.g. a vertex 0.03 away gives 0.0009 < 0.0025 and is welded; one 0.06 away gives
            // 0.0036 and is rejected.
            if (Vector2.SqrMagnitude (otherPoint - point) < maxWeldDistanceSqr)
            {
                edgeWeldResult.edge = otherEdge;
                edgeWeldResult.vertex = otherPoint;
                count++;
                return true;
            }

            return false;
        }
    }
}
