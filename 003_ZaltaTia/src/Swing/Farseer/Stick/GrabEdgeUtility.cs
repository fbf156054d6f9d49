using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using Swing;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Swing.Farseer.Stick
{
    using GameMaterial = ZaltaTia.Seasons.GameMaterial;

    /// <summary>
    /// Finds a floor edge whose end vertex meets a wall hill corner within the grab radius.
    /// </summary>
    internal static class GrabEdgeUtility
    {
        private static ShapeCastParams castParams = new ShapeCastParams(CollisionGroup.All)
        {
            shape = new CircleShape(1f, 0f),
            callback = shapeCastCallback
        };
        
        /// <summary>
        /// Filled by the cast callback and cleared on every call. Being static, grabEdge calls must
        /// not overlap.
        /// </summary>
        private static readonly List<ChainEdge> edgesFound = new List<ChainEdge>(5);
        
        /// <summary>
        /// Reused for every candidate. checkWallValidity and fillGrabResult read it, so they must
        /// follow the init of the same edge.
        /// </summary>
        private static readonly StickEdge tmpEdge = new StickEdge();
        private static Vector2 point;
        private static Vector2 forward;
        private static float radiusSqr;

        public static bool grabEdge(Vector2 _point, Vector2 _pointPrev, Vector2 _velocity, Vector2 _forward, float _radius, out GrabEdgeResult _result)
        {
            //cache
            point = _point;
            forward = _forward;
            radiusSqr = _radius * _radius;
            
            //do the shapecast to find the floor edge
            castParams.depth = 0f;
            // Sweeping from the previous point to the current one catches edges passed during a
            // fast move.
            castParams.startPos = _pointPrev;
            castParams.endPos = _point;
            // This changes the shared circle's radius on every call.
            castParams.shape.Radius = _radius;
            edgesFound.Clear();
            if (PhysicsWorld.collision.shapeCast(ref castParams).success == false)
            {
                _result = new GrabEdgeResult();
                return false;
            }
            
            //find the closer edge that can be grabbed and satisfies the ledge grab algorithm
            return findBestEdge(out _result);
        }

        //we use shapecast so we need to utilize callback to fetch data
        //shapecast does not guarantee deterministic closest fixture
        //so we fetch data from many edges and find the closest one that 
        //satisfies the ledge grab algorithm
        private static bool shapeCastCallback(Fixture _fixture, int _childIndex)
        {
            //ignore non chain shapes
            if (_fixture.Shape.ShapeType != ShapeType.Chain) 
                return false;
            
            //ignore non floor edges
            EdgeType edgeType = StickEdge.getEdgeType(_fixture, _childIndex);
            if (edgeType != EdgeType.Floor)
                return false;

            //cache the edge found
            edgesFound.Add(new ChainEdge(_fixture, _childIndex));
            return true;
        }

        private static bool findBestEdge(out GrabEdgeResult _result)
        {
            //verify each edge found
            foreach (ChainEdge iter in edgesFound)
            {
                //try grab v1
                tmpEdge.init(iter);
                
                //find out if we need to weld the result with another edge (ex: platform is a chain created with edge shapes)
                //testcase: HowToLedgeGrab001
                
                GameMaterial gm = tmpEdge.gameMaterial;
                
                if (gm.canBeGrabbed == false)
                    continue;

                // p0 is grabbable when the edge isn't open, its prev corner is a wall hill, p0
                // lies within the radius, and the wall passes checkWallValidity.
                if (tmpEdge.open == false && tmpEdge.prev.exists && tmpEdge.prev.isLedgeCorner && Vector2.SqrMagnitude(tmpEdge.p0 - point) < radiusSqr && checkWallValidity(tmpEdge.p0, true))
                {
                    _result = fillGrabResult(iter, tmpEdge.p0, tmpEdge.p1, true);
                    return true;
                }

                //try grab v2
                if (tmpEdge.open == false && tmpEdge.next.exists && tmpEdge.next.isLedgeCorner && Vector2.SqrMagnitude(tmpEdge.p1 - point) < radiusSqr && checkWallValidity(tmpEdge.p1, false))
                {
                    _result = fillGrabResult(iter, tmpEdge.p0, tmpEdge.p1, false);
                    return true;
                }
            }
            
            _result = new GrabEdgeResult();
            return false;
        }

        /// <summary>
        /// Rejects a wall whose normal points along forward, or a point behind the wall's normal
        /// side. With forward (1,0), a normal of (-1,0) gives dot -1 and passes.
        /// </summary>
        private static bool checkWallValidity(Vector2 _corner, bool _grabV1)
        {
            ChainEdge wallEdge = _grabV1 ? tmpEdge.prev.id : tmpEdge.next.id;
            Vector2 wallNormal = wallEdge.getNormal();

            //check if wall is not facing the player
            if (wallNormal.dot(forward) > 0)
                return false;
            
            //check if wall is accessible
            Vector2 toPoint = point - _corner;
            if (wallNormal.dot(toPoint) < 0)
                return false;

            return true;
        }

        private static GrabEdgeResult fillGrabResult(ChainEdge _edge, Vector2 _v1, Vector2 _v2, bool _grabV1)
        {
            GrabEdgeResult result;
            result.floor = _edge;
            result.wall = _grabV1 ? tmpEdge.prev.id : tmpEdge.next.id;
            result.vertex = _grabV1 ? _v1 : _v2;
            result.upFloor = _edge.getNormal();
            // This points from the grabbed vertex along the floor toward the other vertex.
            result.dirFloor = _grabV1 ? (_v2 - _v1).normalized : (_v1 - _v2).normalized;
            return result;
            
        }
    }
}
