// Stand-in for the Farseer physics library's World: holds bodies and answers ray casts and box queries on their fixtures; there is no dynamics solver, Step only applies the queued body changes.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    [Flags]
    public enum Category
    {
        None = 0,
        All = int.MaxValue,
        Cat1 = 1, Cat2 = 1 << 1, Cat3 = 1 << 2, Cat4 = 1 << 3, Cat5 = 1 << 4, Cat6 = 1 << 5, Cat7 = 1 << 6, Cat8 = 1 << 7,
        Cat9 = 1 << 8, Cat10 = 1 << 9, Cat11 = 1 << 10, Cat12 = 1 << 11, Cat13 = 1 << 12, Cat14 = 1 << 13, Cat15 = 1 << 14, Cat16 = 1 << 15,
        Cat17 = 1 << 16, Cat18 = 1 << 17, Cat19 = 1 << 18, Cat20 = 1 << 19, Cat21 = 1 << 20, Cat22 = 1 << 21, Cat23 = 1 << 22, Cat24 = 1 << 23,
        Cat25 = 1 << 24, Cat26 = 1 << 25, Cat27 = 1 << 26, Cat28 = 1 << 27, Cat29 = 1 << 28, Cat30 = 1 << 29, Cat31 = 1 << 30,
    }

    /// <summary>
    /// Called for each fixture child the ray hits. Return -1 to ignore the hit, 0 to stop, the
    /// fraction to clip the ray to this hit, or 1 to go on unclipped.
    /// </summary>
    public delegate float RaycastCallback(Fixture fixture, int childIndex, Vector2 point, Vector2 normal, float fraction);

    public class World
    {
        public Vector2 Gravity;
        public readonly List<Body> BodyList = new List<Body>(32);

        private readonly List<Body> bodyAddList = new List<Body>(32);
        private readonly HashSet<Body> bodyRemoveList = new HashSet<Body>();

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        /// <summary>Queued until ProcessChanges; the body's fixtures are found by queries at once.</summary>
        public void AddBody(Body body)
        {
            if (!bodyAddList.Contains(body) && !BodyList.Contains(body)) bodyAddList.Add(body);
        }

        /// <summary>Queued until ProcessChanges, so it can be called while walking BodyList.</summary>
        public void RemoveBody(Body body)
        {
            bodyRemoveList.Add(body);
        }

        public void ProcessChanges()
        {
            if (bodyAddList.Count > 0)
            {
                BodyList.AddRange(bodyAddList);
                bodyAddList.Clear();
            }

            if (bodyRemoveList.Count > 0)
            {
                foreach (var body in bodyRemoveList)
                {
                    BodyList.Remove(body);
                    body._world = null;
                }
                bodyRemoveList.Clear();
            }
        }

        /// <summary>Bodies keep the transforms they were given; only queued changes are applied.</summary>
        public void Step(float dt)
        {
            ProcessChanges();
        }

        public void ClearForces()
        {
        }

        public void RayCast(RaycastCallback callback, Vector2 point1, Vector2 point2)
        {
            var input = new RayCastInput { Point1 = point1, Point2 = point2, MaxFraction = 1f };
            for (int b = 0, count = liveBodyCount; b < count; b++)
            {
                Body body = liveBody(b);
                if (!body.Enabled) continue;
                for (int f = 0; f < body.FixtureList.Count; f++)
                {
                    Fixture fixture = body.FixtureList[f];
                    for (int child = 0, childCount = fixture.Shape.ChildCount; child < childCount; child++)
                    {
                        if (!fixture.Shape.RayCast(out RayCastOutput output, ref input, ref body._xf, child)) continue;

                        float fraction = output.Fraction;
                        Vector2 point = point1 * (1f - fraction) + point2 * fraction;
                        float value = callback(fixture, child, point, output.Normal, fraction);
                        if (value == 0f) return;
                        if (value > 0f) input.MaxFraction = value;
                    }
                }
            }
        }

        /// <summary>Calls back each fixture child whose box overlaps aabb, until the callback returns false.</summary>
        public void QueryAABB(Func<Fixture, int, bool> callback, ref AABB aabb)
        {
            for (int b = 0, count = liveBodyCount; b < count; b++)
            {
                Body body = liveBody(b);
                if (!body.Enabled) continue;
                for (int f = 0; f < body.FixtureList.Count; f++)
                {
                    Fixture fixture = body.FixtureList[f];
                    for (int child = 0, childCount = fixture.Shape.ChildCount; child < childCount; child++)
                    {
                        fixture.Shape.ComputeAABB(out AABB box, ref body._xf, child);
                        if (!AABB.TestOverlap(ref box, ref aabb)) continue;
                        if (!callback(fixture, child)) return;
                    }
                }
            }
        }

        private int liveBodyCount => BodyList.Count + bodyAddList.Count;
        private Body liveBody(int _index) => _index < BodyList.Count ? BodyList[_index] : bodyAddList[_index - BodyList.Count];
    }

    public class ContactManager
    {
        /// <summary>
        /// Box2D filtering: a shared non-zero group decides alone (positive collides), otherwise
        /// each fixture's mask must take the other's category. The depth is not compared.
        /// </summary>
        public static bool ShouldCollide(Fixture fixtureA, float depth, Fixture fixtureB)
        {
            if (fixtureA.CollisionGroup == fixtureB.CollisionGroup && fixtureA.CollisionGroup != 0)
                return fixtureA.CollisionGroup > 0;

            return (fixtureA.CollidesWith & fixtureB.CollisionCategories) != 0 &&
                   (fixtureA.CollisionCategories & fixtureB.CollidesWith) != 0;
        }
    }
}
