/*
 * Finds contacts between a shape placed at a fixed position and the fixtures around it. The shape
 * sits on a disabled body, and the world is queried over the shape's box. Each candidate that
 * passes filtering is evaluated with a reusable blank contact, and its manifold points become
 * CollisionInfo entries.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using UnityEngine;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace FarseerPhysics.Unity
{
    //collides shape to world (useful for getting perpendicular vector)
    class ShapeCollisioner : BaseCaster
    {
        private readonly Body fakeBody;
        private readonly Fixture fakeFixture;
        private readonly Contact fakeContact;
        private readonly List<CollisionInfo> collisions = new List<CollisionInfo>(10);
        
        public ShapeCollisioner(World _world) : base(_world)
        {
            fakeBody = new Body(new Vector2())
            {
                _world = this.world,
                Enabled = false
            };
            fakeFixture = fakeBody.CreateFixtureNoShapeClone(new CircleShape());
            fakeContact = Contact.CreateBlank(_world);
        }

        /// <summary>
        /// Returns the collisioner's own list, which is cleared and refilled on each call to this
        /// overload.
        /// </summary>
        public List<CollisionInfo> shapeCollision(ref ShapeCollisionParams _params)
        {
            shapeCollision(ref _params, collisions);
            return collisions;
        }
        
        /// <summary>
        /// Clears _collisions first. The return value counts fixture children with at least one
        /// manifold point, not entries, so a fixture touching at two points adds two entries but
        /// counts once.
        /// </summary>
        public int shapeCollision(ref ShapeCollisionParams _params, List<CollisionInfo> _collisions)
        {
            _collisions.Clear();
            fakeFixture.Shape = _params.shape;

            var pos = (Vector2)_params.pos;
            fakeBody.SetTransformIgnoreContactsAndBroadPhase(ref pos, 0f);

            var aabb = new AABB();
            _params.shape.ComputeAABB(out aabb, ref fakeBody._xf, 0);

            int collisionCount = 0;
            var callback = _params.callback;
            float depth = _params.depth;
            
            // Without useFilterCategory, the mask has bits 0–30 set.
            fakeBody.CollidesWith = _params.useFilterCategory ? _params.filterCategory : (Category)Int32.MaxValue;
            
            world.QueryAABB((fixture, childIndex) =>
            {
                //sometimes fake body is in there (on the same position)
                if (fixture.Body == fakeBody) return true;
                if (!ContactManager.ShouldCollide(fakeFixture, depth, fixture)) return true;
                if (callback != null && !callback(fixture, childIndex)) return true;
                
                // The blank contact is re-pointed at this pair and evaluated to refresh its
                // manifold.
                fakeContact.reinit(fakeFixture, 0, fixture, childIndex);
                fakeContact.evaluate();

                Vector2 normal;
                FixedArray2<Vector2> points;
                if (fakeContact.Manifold.PointCount > 0)
                {
                    fakeContact.GetWorldManifold(out normal, out points);
                    // The normal and points stored below are the ones written by
                    // snapManifoldPoints.
                    fakeContact.snapManifoldPoints(out normal, out points);
                
                    for (int i = 0; i < fakeContact.Manifold.PointCount; i++)
                    {
                        _collisions.Add(new CollisionInfo()
                        {
                            normal = normal,
                            point = points[i],
                            fixture = fixture,
                            childIndex = childIndex
                        });
                    }

                    collisionCount++;
                }
                
                // Returning true keeps the query going over every fixture in the box.
                return true;
            }, ref aabb);

            return collisionCount;
        }
    }
}
