/*
 * Sweeps a shape in a straight line from a start to an end position and reports the fixtures it
 * would hit, ordered by time of impact. A disabled body holds the shape, with its transform and
 * sweep set to the path. The world is queried over the box covering the whole path, and each
 * candidate goes through filtering and a time-of-impact test before being inserted in order. The
 * query callback reads the copied parameters and target list from fields, so a caster must not be
 * reused while a cast runs.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace FarseerPhysics.Unity
{
    public struct ShapeCastParams
    {
        public Vector2 startPos;
        public Vector2 endPos;
        public float depth;
        public Shape shape;
        public ZaltaTia.Seasons.CollisionGroupCategories collisionGroup;
        public ShapeCastCallback callback;
        public bool includeOverlappedShape;

        /// <summary>
        /// The group argument becomes its category masks through the implicit operator of
        /// CollisionGroupCategories.
        /// </summary>
        public ShapeCastParams(ZaltaTia.Seasons.CollisionGroup _collisionGroup)
        {
            startPos = Vector2.zero;
            endPos = Vector2.zero;
            depth = 0f;
            shape = null;
            collisionGroup = _collisionGroup;
            callback = null;
            includeOverlappedShape = false;
        }
    }

    public class ShapeCastResultList : List<ShapeCastResult>
    {
        public ShapeCastResultList()
        {
        }

        public ShapeCastResultList(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Inserts before the first element with a larger toi, keeping ascending order, and equal
        /// values go after existing ones. For [0.2, 0.5], adding 0.3 lands at index 1 and adding
        /// 0.5 lands at the end.
        /// </summary>
        public void addSorted(ShapeCastResult _item)
        {
            for (int i = 0; i < Count; i++)
            {
                if (_item.toi < this[i].toi)
                {
                    Insert(i, _item);
                    return;
                }
            }

            Add(_item);
        }
    }

    class ShapeCaster : BaseCaster
    {
        private readonly Body fakeBody;
        private readonly Fixture fakeFixture;

        //queried data
        private ShapeCastParams cast;
        private ShapeCastResultList results;

        private readonly ShapeCastResultList sharedResults = new ShapeCastResultList();
        private readonly TOIInput input = new TOIInput();
        private readonly Func<Fixture, int, bool> m_defaultCallback;

        public ShapeCaster(World _world) : base(_world)
        {
            fakeBody = new Body(new Microsoft.Xna.Framework.Vector2())
            {
                _world = this.world,
                Enabled = false
            };
            fakeFixture = fakeBody.CreateFixtureNoShapeClone(new CircleShape());
            m_defaultCallback = defaultCallback;
        }

        public ShapeCastResult shapeCast(ref ShapeCastParams _params)
        {
            sharedResults.Clear();
            if (shapeCastAll(ref _params, sharedResults))
            {
                // The list is sorted by toi, so element 0 is the earliest hit.
                return sharedResults[0];
            }

            // On a miss the result describes reaching endPos unobstructed: toi 1, no fixture and
            // index -1.
            return new ShapeCastResult()
            {
                success = false,
                posAtTOI = _params.endPos,
                toi = 1,
                fixture = null,
                index = -1,
            };
        }

        /// <summary>
        /// Returns the caster's own list, which the next shapeCast or shapeCastAll call clears.
        /// </summary>
        public ShapeCastResultList shapeCastAll(ref ShapeCastParams _params)
        {
            sharedResults.Clear();
            shapeCastAll(ref _params, sharedResults);
            return sharedResults;
        }

        /// <summary>
        /// Appends to _results without clearing it and returns true only if this call added at
        /// least one hit.
        /// </summary>
        public bool shapeCastAll(ref ShapeCastParams _params, ShapeCastResultList _results)
        {
            fakeFixture.Shape = _params.shape;
            fakeFixture.CollisionCategories = _params.collisionGroup.collisionCategories != 0 ? 
                _params.collisionGroup.collisionCategories : (Category)1;
            fakeFixture.CollidesWith = _params.collisionGroup.collidesWith != 0 ? 
                _params.collisionGroup.collidesWith : (Category)Int32.MaxValue;

            var pos = (Microsoft.Xna.Framework.Vector2)_params.startPos;
            fakeBody.SetTransformIgnoreContactsAndBroadPhase(ref pos, 0f);
            // The sweep runs from startPos at t 0 to endPos at t 1, which computeTOI relies on.
            fakeBody._sweep.C = _params.endPos;
            fakeBody._sweep.C0 = _params.startPos;

            var aabb1 = new AABB();
            var aabb2 = new AABB();
            _params.shape.ComputeAABB(out aabb1, ref fakeBody._xf, 0);
            aabb2 = aabb1;
            // The start box is shifted by the travel vector and merged with the original to cover
            // the path. A unit circle at (0,0) cast to (5,0) gives (-1,-1)–(1,1) and (4,-1)–(6,1),
            // which combine to (-1,-1)–(6,1).
            Vector2 vector2 = _params.endPos - _params.startPos;
            aabb2.LowerBound += vector2;
            aabb2.UpperBound += vector2;
            var aabb3 = aabb1;
            aabb3.Combine(ref aabb2);

            // Stored in fields so the query callback, which only receives fixture and child index,
            // can read them.
            cast = _params;
            results = _results;
            
            int oldCount = _results.Count;
            world.QueryAABB(m_defaultCallback, ref aabb3);
            return results.Count > oldCount;
        }

        private bool defaultCallback(Fixture _fixture, int _childIndex)
        {
            //fake body is usually inside the query
            if (_fixture.Body == fakeBody) return true;
            if (!ContactManager.ShouldCollide(fakeFixture, cast.depth, _fixture)) return true;
            if (_fixture.isEdgeOpen(_childIndex)) return true;
            if (cast.callback != null && !cast.callback(_fixture, _childIndex)) return true;

            if (computeTOI(_fixture, _childIndex, cast.includeOverlappedShape, out var toi))
            {
                var result = new ShapeCastResult()
                {
                    success = true,
                    posAtTOI = Vector2.Lerp(cast.startPos, cast.endPos, toi),
                    toi = toi,
                    fixture = _fixture,
                    index = _childIndex,
                };
                
                results.addSorted(result);
            }

            // Always returns true, so the query visits every overlapping fixture instead of
            // stopping at the first.
            return true;
        }

        private bool computeTOI(Fixture fB, int childIndexB, bool _includeOverlappedShape, out float toi)
        {
            Fixture fixtureA = fakeFixture;
            input.ProxyA.Set(fixtureA.Shape, 0);
            input.ProxyB.Set(fB.Shape, childIndexB);
            input.SweepA = fixtureA.Body._sweep;
            input.SweepB = fB.Body._sweep;
            input.TMax = 1f;
            TOIOutput output;

            TimeOfImpact.CalculateTimeOfImpact(out output, input);
            // Touching counts as a hit at T and Separated as a miss. Overlapped counts only when
            // requested, and any other state is a miss.
            toi = output.T;
            switch (output.State)
            {
                case TOIOutputState.Touching:
                    return true;
                case TOIOutputState.Seperated:
                    return false;
                case TOIOutputState.Overlapped:
                    return _includeOverlappedShape;
            }

            return false;
        }
    }
}
