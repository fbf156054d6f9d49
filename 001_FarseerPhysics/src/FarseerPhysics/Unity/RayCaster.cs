/*
 * Casts rays through the world and keeps the nearest accepted hit, either against any fixture or
 * only against chain edges, optionally skipping edges that face away. Each public call copies its
 * parameters into fields, runs World.RayCast with a cached callback, then clears them. The
 * callbacks read those fields, so one caster must not run nested or concurrent casts. A disabled
 * body with a circle fixture serves only as the filter source for ShouldCollide.
 */
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using UnityEngine;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace FarseerPhysics.Unity
{
    class RayCaster : BaseCaster
    {
        private float depth;
        private readonly Fixture fakeFixture;
        private RayCastCallback callback;
        private bool ignoreBackface;
        private UnityEngine.Vector2 castDir;
        private RayCastResult result;
        /// <summary>
        /// The delegates are made once here, so each cast reuses them rather than converting the
        /// method group anew.
        /// </summary>
        private readonly RaycastCallback m_defaultCallback;
        private readonly RaycastCallback m_chainCallback;

        public RayCaster(World _world) : base(_world)
        {
            var fakeBody = new Body(new Vector2())
            {
                _world = this.world,
                Enabled = false
            };
            fakeFixture = fakeBody.CreateFixtureNoShapeClone(new CircleShape());
            m_defaultCallback = defaultCallback;
            m_chainCallback = chainCallback;
        }

        public RayCastResult raycast(ref RayCastParams _params)
        {
            return raycast(ref _params, m_defaultCallback);
        }

        public RayCastResult raycastChain(ref RayCastParams _params, bool _ignoreBackface = true)
        {
            //temporarily set it as we can't pass that ref to callback
            ignoreBackface = _ignoreBackface;

            //we can skip right away
            if (ignoreBackface)
            {
                // castDir is only read when ignoreBackface is set, so it is left stale otherwise.
                castDir = (_params.endPos - _params.startPos).normalized;
            }

            return raycast(ref _params, m_chainCallback);
        }

        private RayCastResult raycast(ref RayCastParams _params, RaycastCallback _fullCallback)
        {
            depth = _params.depth;
            callback = _params.callback;
            
            // A zero category or mask falls back to category 1 and a mask with bits 0–30 set, so a
            // zeroed group is cast with those defaults rather than with empty masks.
            fakeFixture.CollisionCategories = _params.collisionGroup.collisionCategories != 0 ? 
                _params.collisionGroup.collisionCategories : (Category)1;
            fakeFixture.CollidesWith = _params.collisionGroup.collidesWith != 0 ? 
                _params.collisionGroup.collidesWith : (Category)Int32.MaxValue;

            result = new RayCastResult();
            // Each accepted hit returns its fraction, which clips the ray, so later reports can
            // only be nearer and result ends as the closest hit. Returning -1 skips a fixture and
            // continues.
            world.RayCast(_fullCallback, _params.startPos, _params.endPos);
            callback = null;
            depth = 0f;

            // result was reset before the cast, so success just reflects whether any callback
            // stored a fixture.
            result.success = result.fixture != null;
            return result;
        }

        private float defaultCallback(Fixture _fixture, int _childIndex, Vector2 _point, Vector2 _normal, float _fraction)
        {
            if (!ContactManager.ShouldCollide(fakeFixture, depth, _fixture)) return -1f;
            if (_fixture.isEdgeOpen(_childIndex)) return -1f;
            if (callback != null && !callback(_fixture, _childIndex)) return -1f;

            result.fixture = _fixture;
            result.index = _childIndex;
            result.toi = _fraction;
            result.posAtTOI = _point;
            result.normalAtTOI = _normal;
            return _fraction;
        }

        private float chainCallback(Fixture _fixture, int _childIndex, Vector2 _point, Vector2 _normal, float _fraction)
        {
            if (_fixture.Shape.ShapeType != ShapeType.Chain) return -1f;
            if (!ContactManager.ShouldCollide(fakeFixture, depth, _fixture)) return -1f;
            if (_fixture.isEdgeOpen(_childIndex)) return -1f;
            // Edges whose cross product with the cast direction is negative are skipped when
            // ignoreBackface is set.
            if (ignoreBackface && !CollisionUtil.facesTowardCast(castDir, _fixture, _childIndex)) return -1f;
            if (callback != null && !callback(_fixture, _childIndex)) return -1f;
            
            result.fixture = _fixture;
            result.index = _childIndex;
            result.toi = _fraction;
            result.posAtTOI = _point;
            result.normalAtTOI = _normal;
            return _fraction;
        }
    }
}
