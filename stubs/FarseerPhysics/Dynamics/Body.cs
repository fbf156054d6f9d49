// Stand-in for the Farseer physics library's Body and Fixture: a body keeps the transform it is given and carries fixtures for the world's queries; there is no dynamics solver.
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Transforms;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class Body
    {
        public World _world;
        public Transform _xf;
        public Sweep _sweep;
        public readonly List<Fixture> FixtureList = new List<Fixture>(1);
        public bool Enabled = true;

        private Category collisionCategories = Category.Cat1;
        private Category collidesWith = Category.All;

        /// <summary>A body in the world; its fixtures take part in the world's queries while Enabled.</summary>
        public Body(World world) : this(Vector2.Zero)
        {
            _world = world;
            world.AddBody(this);
        }

        /// <summary>A body that no world holds.</summary>
        public Body(Vector2 position)
        {
            _xf.q.SetIdentity();
            SetTransformIgnoreContactsAndBroadPhase(ref position, 0f);
        }

        public Category CollisionCategories
        {
            get { return collisionCategories; }
            set
            {
                collisionCategories = value;
                foreach (var fixture in FixtureList) fixture.CollisionCategories = value;
            }
        }

        public Category CollidesWith
        {
            get { return collidesWith; }
            set
            {
                collidesWith = value;
                foreach (var fixture in FixtureList) fixture.CollidesWith = value;
            }
        }

        public Fixture CreateFixtureNoShapeClone(Shape shape, object userData = null)
        {
            var fixture = new Fixture(this, shape, userData);
            FixtureList.Add(fixture);
            return fixture;
        }

        public void SetTransform(Vector2 position, float rotation)
        {
            SetTransformIgnoreContactsAndBroadPhase(ref position, rotation);
        }

        public void SetTransformIgnoreContacts(Vector2 position, float rotation)
        {
            SetTransformIgnoreContactsAndBroadPhase(ref position, rotation);
        }

        /// <summary>Places the body with no motion: the sweep starts and ends at the new transform.</summary>
        public void SetTransformIgnoreContactsAndBroadPhase(ref Vector2 position, float rotation)
        {
            _xf.q.Set(rotation);
            _xf.p = position;
            _sweep.C = MathUtils.Mul(ref _xf, _sweep.LocalCenter);
            _sweep.A = rotation;
            _sweep.C0 = _sweep.C;
            _sweep.A0 = rotation;
        }

        public Vector2 TransformPoint(Vector2 localPoint) => MathUtils.Mul(ref _xf, localPoint);
        public Vector2 TransformDirection(Vector2 localVector) => MathUtils.Mul(_xf.q, localVector);
    }

    public class Fixture
    {
        public Shape Shape;
        public object UserData;
        public Category CollisionCategories;
        public Category CollidesWith;
        public short CollisionGroup;

        internal Fixture(Body body, Shape shape, object userData)
        {
            Body = body;
            Shape = shape;
            UserData = userData;
            CollisionCategories = body.CollisionCategories;
            CollidesWith = body.CollidesWith;
        }

        public Body Body { get; private set; }
    }
}
