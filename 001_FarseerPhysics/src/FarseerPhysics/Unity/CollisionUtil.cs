/*
 * Single entry point for world queries: it builds a ray caster, a shape caster and a shape
 * collider over the same World and forwards each call to them. Two static helpers decide whether a
 * chain edge faces a cast direction. The casters keep per-call state in fields. They also return
 * their own reused lists from the overloads without a list argument, so the next call of that kind
 * overwrites a list returned earlier.
 */
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Swing;
using Swing.Farseer;
using UnityEngine;

namespace FarseerPhysics.Unity
{
    public class CollisionUtil
    {
        private readonly RayCaster rayCaster;
        private readonly ShapeCaster shapeCaster;
        private readonly ShapeCollisioner shapeCollisioner;

        public CollisionUtil(World _world)
        {
            rayCaster = new RayCaster(_world);
            shapeCaster = new ShapeCaster(_world);
            shapeCollisioner = new ShapeCollisioner(_world);
        }

        public RayCastResult raycast(ref RayCastParams _params)
        {
            return rayCaster.raycast(ref _params);
        }

        public RayCastResult raycastChain(ref RayCastParams _params, bool _ignoreBackface = true)
        {
            return rayCaster.raycastChain(ref _params, _ignoreBackface);
        }

        public ShapeCastResult shapeCast(ref ShapeCastParams _params)
        {
            return shapeCaster.shapeCast(ref _params);
        }
        
        public IList<ShapeCastResult> shapeCastAll(ref ShapeCastParams _params)
        {
            return shapeCaster.shapeCastAll(ref _params);
        }
        
        public bool shapeCastAll(ref ShapeCastParams _params, ShapeCastResultList _results)
        {
            return shapeCaster.shapeCastAll(ref _params, _results);
        }

        public List<CollisionInfo> shapeCollision(ref ShapeCollisionParams _params)
        {
            return shapeCollisioner.shapeCollision(ref _params);
        }

        public int shapeCollision(ref ShapeCollisionParams _params, List<CollisionInfo> _collisions)
        {
            return shapeCollisioner.shapeCollision(ref _params, _collisions);
        }

        /// <summary>
        /// Looks up the chain's edge direction for the child index on the fixture's body, then
        /// applies the facing test. The fixture's shape must be a ChainShape, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public static bool facesTowardCast(Vector2 _castDir, Fixture _chainFixture, int _childIndex)
        {
            var chain = (ChainShape) _chainFixture.Shape;
            var edgeDir = chain.getEdgeDir(_childIndex,  _chainFixture.Body);
            return facesTowardCast(_castDir, edgeDir);
        }
        
        public static bool facesTowardCast(Vector2 _castDir, Vector2 _edgeDir)
        {
            //normalized edges
            var cross = _castDir.cross(_edgeDir);
            // A non-negative 2D cross product counts as facing the cast, so an edge exactly
            // parallel to the cast direction (cross 0) passes.
            return cross >= 0f;
        }
    }
}
