/*
 * Builds a Farseer chain body from the carpet's edge points and refits it whenever the spline
 * changes. It answers the physics code's per-edge questions about material and openness, and
 * tracks the objects stuck on it in users from their stick events.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Swing;
using Swing.Farseer;
using Swing.Farseer.Stick;
using Swing.Geometry;
using UnityEngine;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Solid chain along the carpet's edges in the physics world, present while enabled. It keeps
    /// the list of the objects stuck on it.
    /// </summary>
    public abstract class CarpetCollider : CarpetComponent, ICollider, IFixtureEdgeContainer, IEventListener<StickEvent>
    {
        public CollisionGroup collisionGroup;
        public GameMaterial gameMaterial;

        public Fixture fixture { get; private set; }
        public readonly ColliderUserList users = new ColliderUserList();

        ColliderUserList ICollider.users { get { return users; } }

        /// <summary>
        /// The chain shape is given this list itself; updateShape refills it in place rather than
        /// replacing it.
        /// </summary>
        private readonly Vertices vertices = new Vertices();
        private Body body;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (body == null)
            {
                ChainShape shape = new ChainShape();
                shape.Vertices = vertices;
                updateShape();
                body = new Body(PhysicsWorld.world);
                fixture = body.CreateFixtureNoShapeClone(shape, this);
                CollisionGroupUtility.setCollisionGroup(body, collisionGroup);
            }
            else
            {
                updateShape();
            }
            updateTransform();
            PhysicsWorld.world.AddBody(body);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (body != null && PhysicsWorld.isInit)
                PhysicsWorld.world.RemoveBody(body);
        }

        public override void onSplineUpdate(SplineUpdateType _updateType)
        {
            base.onSplineUpdate(_updateType);
            if (body != null)
            {
                updateShape();
                updateTransform();
            }
        }

        void IEventListener<StickEvent>.onEvent(StickEvent _event)
        {
            users.registerUser(_event);
        }

        public GameMaterial getGameMaterial(int _edgeIndex)
        {
            // A missing material falls back to the game's default. The edge index is not read, so
            // every edge reports the same material.
            if (!gameMaterial) return Manager.data.defaultGameMaterial;
            return gameMaterial;
        }

        public bool isOpen(int _edgeIndex)
        {
            // _edgeIndex indexes carpet.edges directly, so it must be below carpet.edges.Length.
            return carpet.edges[_edgeIndex].open;
        }

        /// <summary>
        /// The carpet's edge positions in the collider's space, scale included since the body takes
        /// only position and angle.
        /// </summary>
        private void updateShape()
        {
            vertices.Clear();
            // With no carpet or no edges, the list is left empty.
            if (!carpet || carpet.edges == null)
                return;
            // Example: a carpet edge at local (1,0), with the carpet scaled by 2 and placed at
            // (5,0), is (7,0) in the world. For a collider at (4,0) with no rotation, it becomes
            // (3,0) in the collider's space.
            Matrix4x4 toLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse * carpet.transform.localToWorldMatrix;
            for (int i = 0; i < carpet.edges.Length; i++)
            {
                Vector3 pos = toLocal.MultiplyPoint3x4(carpet.edges[i].pos);
                vertices.Add(new XnaVector2(pos.x, pos.y));
            }
        }

        private void updateTransform()
        {
            Vector3 pos = transform.position;
            body.SetTransform(new XnaVector2(pos.x, pos.y), transform.eulerAngles.z * Mathf.Deg2Rad);
        }
    }
}
