// Stand-in for the Farseer physics library's Contact: a contact between two fixture children evaluated on demand from their closest points (one manifold point at most); there is no dynamics solver and the world keeps no contact list.
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    public struct Manifold
    {
        public int PointCount;
    }

    public class Contact
    {
        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }
        public int ChildIndexA { get; private set; }
        public int ChildIndexB { get; private set; }
        public Manifold Manifold;

        private readonly DistanceProxy proxyA = new DistanceProxy();
        private readonly DistanceProxy proxyB = new DistanceProxy();
        private Vector2 normal;
        private Vector2 surfaceA;
        private Vector2 surfaceB;

        private Contact()
        {
        }

        public static Contact CreateBlank(World world)
        {
            return new Contact();
        }

        public void reinit(Fixture fixtureA, int indexA, Fixture fixtureB, int indexB)
        {
            FixtureA = fixtureA;
            ChildIndexA = indexA;
            FixtureB = fixtureB;
            ChildIndexB = indexB;
            Manifold = new Manifold();
        }

        /// <summary>
        /// One point when the skins overlap and the cores do not; the normal points from A to B.
        /// Cores that overlap give no point.
        /// </summary>
        public void evaluate()
        {
            Manifold = new Manifold();
            proxyA.Set(FixtureA.Shape, ChildIndexA);
            proxyB.Set(FixtureB.Shape, ChildIndexB);
            float distance = Distance.ComputeDistance(proxyA, ref FixtureA.Body._xf, proxyB, ref FixtureB.Body._xf, out Vector2 pA, out Vector2 pB);
            if (distance <= 0f || distance >= proxyA.Radius + proxyB.Radius) return;

            normal = (pB - pA) / distance;
            surfaceA = pA + normal * proxyA.Radius;
            surfaceB = pB - normal * proxyB.Radius;
            Manifold.PointCount = 1;
        }

        /// <summary>The point lies halfway between the two surfaces.</summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            normal = this.normal;
            points = new FixedArray2<Vector2>();
            points[0] = (surfaceA + surfaceB) * 0.5f;
        }

        /// <summary>The point lies on fixture B's surface.</summary>
        public void snapManifoldPoints(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            normal = this.normal;
            points = new FixedArray2<Vector2>();
            points[0] = surfaceB;
        }
    }
}
