/*
 * Sensors test each other for overlap by hand each fixed step rather than through the physics
 * solver. Every enabled sensor sits in one static list, compares its world rect with each sensor
 * it accepts, and keeps a symmetric touching list, so both sides get their begin and end calls in
 * the same step. The Farseer body and fixture carry the collision categories and give the
 * callbacks real fixtures and a reusable contact.
 */
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Swing.Farseer;
using UnityEngine;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// A box sensor of size around center (scaled by the transform) in the physics world. While enabled it
    /// watches the other enabled sensors whose collision group it accepts, and calls
    /// onCollisionBegin and onCollisionEnd when one starts or stops overlapping it; its own
    /// fixture is always _fixtureA. Events about the sensor go to sendMessageRoot when set, else
    /// to its own object.
    /// </summary>
    public abstract class BaseSensor : BaseMonoBehaviour, ISensor
    {
        public Vector2 center;
        public Vector2 size = Vector2.one;
        public GameObject sendMessageRoot;

        public GameObject messageRoot { get { return sendMessageRoot ? sendMessageRoot : gameObject; } }

        protected virtual CollisionGroup collisionGroup { get { return CollisionGroup.Trigger; } }

        protected Fixture fixture { get; private set; }

        /// <summary>
        /// Shared by every enabled sensor; FixedUpdate walks it to find pairs.
        /// </summary>
        private static readonly List<BaseSensor> sensors = new List<BaseSensor>();
        /// <summary>
        /// Kept symmetric: when A lists B, B lists A, which OnDisable relies on to unlink both
        /// sides.
        /// </summary>
        private readonly List<BaseSensor> touching = new List<BaseSensor>();
        private Body body;
        private Contact contact;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The body is built once, on first enable, so later changes to size, center or scale
            // do not reshape the fixture. worldRect still reads them fresh each step.
            if (body == null)
            {
                body = new Body(XnaVector2.Zero);
                body.setCollisionGroup(collisionGroup);
                Vector2 scale = transform.lossyScale;
                // Example: center (0,0), size (2,1) and lossy scale (3,1) give min (-3,-0.5) and
                // max (3,0.5).
                Vector2 min = Vector2.Scale(center - size * 0.5f, scale);
                Vector2 max = Vector2.Scale(center + size * 0.5f, scale);
                Vertices box = new Vertices(4)
                {
                    new XnaVector2(min.x, min.y),
                    new XnaVector2(max.x, min.y),
                    new XnaVector2(max.x, max.y),
                    new XnaVector2(min.x, max.y)
                };
                fixture = body.CreateFixtureNoShapeClone(new PolygonShape(box, 0), this);
                contact = Contact.CreateBlank(null);
            }
            if (PhysicsWorld.isInit)
                PhysicsWorld.world.AddBody(body);
            sensors.Add(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            sensors.Remove(this);
            if (PhysicsWorld.isInit)
                PhysicsWorld.world.RemoveBody(body);
            // Every remaining partner is unlinked and both sides get an end call, so no sensor
            // keeps touching a disabled one.
            while (touching.Count > 0)
            {
                BaseSensor other = touching[touching.Count - 1];
                touching.RemoveAt(touching.Count - 1);
                other.touching.Remove(this);
                endContact(this, other);
                endContact(other, this);
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            updateBody();
            // Walked backwards with the bounds check below, because a callback may disable sensors
            // and shrink the list mid-loop.
            for (int i = sensors.Count - 1; i >= 0; i--)
            {
                if (i >= sensors.Count)
                    continue;
                BaseSensor other = sensors[i];
                if (other == this || !accepts(other))
                    continue;
                other.updateBody();
                // Tested from both sides since overlaps is virtual and either sensor may use its
                // own shape.
                bool overlap = overlaps(other) || other.overlaps(this);
                // Each pair is visited by both sensors in a step; this check makes the second
                // visit find the state settled, so events fire once.
                bool wasTouching = touching.Contains(other);
                if (overlap && !wasTouching)
                {
                    touching.Add(other);
                    other.touching.Add(this);
                    beginContact(this, other);
                    beginContact(other, this);
                }
                else if (!overlap && wasTouching)
                {
                    touching.Remove(other);
                    other.touching.Remove(this);
                    endContact(this, other);
                    endContact(other, this);
                }
            }
        }

        protected virtual bool onCollisionBegin(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
        {
            return true;
        }

        protected virtual void onCollisionEnd(Fixture _fixtureA, Fixture _fixtureB, Contact _contact)
        {
        }

        private static void beginContact(BaseSensor _a, BaseSensor _b)
        {
            // Each sensor reinitializes its one contact for every call, so its contents change
            // after the handler returns.
            _a.contact.reinit(_a.fixture, 0, _b.fixture, 0);
            _a.onCollisionBegin(_a.fixture, _b.fixture, _a.contact);
        }

        private static void endContact(BaseSensor _a, BaseSensor _b)
        {
            _a.contact.reinit(_a.fixture, 0, _b.fixture, 0);
            _a.onCollisionEnd(_a.fixture, _b.fixture, _a.contact);
        }

        /// <summary>
        /// Whether the two sensors' boxes overlap.
        /// </summary>
        protected virtual bool overlaps(BaseSensor _other)
        {
            return worldRect.Overlaps(_other.worldRect);
        }

        private bool accepts(BaseSensor _other)
        {
            // Each side's mask must include the other's category; a one-way match is refused.
            return (fixture.CollidesWith & _other.fixture.CollisionCategories) != 0
                && (_other.fixture.CollidesWith & fixture.CollisionCategories) != 0;
        }

        private Rect worldRect
        {
            get
            {
                // Absolute values keep the size positive under mirrored scale. Rotation moves the
                // center only, so the rect stays axis-aligned.
                Vector3 scale = transform.lossyScale;
                Vector2 worldSize = new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y));
                Vector2 worldCenter = transform.TransformPoint(center);
                return new Rect(worldCenter - worldSize * 0.5f, worldSize);
            }
        }

        private void updateBody()
        {
            Vector3 pos = transform.position;
            // Only position and z angle go to the body; scale was baked into the fixture's
            // vertices when it was built.
            body.SetTransform(new XnaVector2(pos.x, pos.y), transform.eulerAngles.z * Mathf.Deg2Rad);
        }
    }
}
