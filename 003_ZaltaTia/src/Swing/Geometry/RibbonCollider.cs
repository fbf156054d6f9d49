using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Swing.Farseer;
using Swing.Farseer.Stick;
using UnityEngine;
using ZaltaTia.Seasons;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;

namespace Swing.Geometry
{
    using GameMaterial = ZaltaTia.Seasons.GameMaterial;

    /// <summary>
    /// Marks a ribbon as solid for the game, with the material its surface is made of: a chain
    /// along the ribbon's curve in the physics world, present while enabled. It keeps the list of
    /// the objects stuck on it.
    /// </summary>
    public abstract class RibbonCollider : RibbonComponent, ICollider, IEventListener<StickEvent>
    {
        /// <summary>
        /// Which faces of the ribbon collide.
        /// </summary>
        public enum CollisionSide
        {
            TopOnly,
            BottomOnly,
            DoubleSided
        }

        /// <summary>
        /// Each bezier edge of the ribbon becomes this many straight edges of the chain.
        /// </summary>
        private const int edgeSubdivisions = 8;

        public CollisionSide collisionSide = CollisionSide.TopOnly;
        public CollisionGroup collisionGroup;
        public GameMaterial gameMaterial;

        public Fixture fixture { get; private set; }
        public readonly ColliderUserList users = new ColliderUserList();

        ColliderUserList ICollider.users { get { return users; } }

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
            if (!gameMaterial) return Manager.data.defaultGameMaterial;
            return gameMaterial;
        }

        /// <summary>
        /// Points along the ribbon in the collider's space, scale included since the body takes
        /// only position and angle. The top runs in node order, the bottom the other way, and a
        /// double-sided ribbon goes out and back over the same points.
        /// </summary>
        private void updateShape()
        {
            vertices.Clear();
            if (!ribbon || ribbon.nodes == null || ribbon.nodeCount < 2)
                return;
            Matrix4x4 toLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse * ribbon.transform.localToWorldMatrix;
            int edgeCount = ribbon.closePolyline ? ribbon.nodeCount : ribbon.nodeCount - 1;
            for (int e = 0; e < edgeCount; e++)
                for (int k = 0; k < edgeSubdivisions; k++)
                    addVertex(toLocal, ribbon.at(e, k / (float)edgeSubdivisions).pos);
            addVertex(toLocal, ribbon.at(edgeCount - 1, 1f).pos);
            if (collisionSide == CollisionSide.BottomOnly)
                vertices.Reverse();
            else if (collisionSide == CollisionSide.DoubleSided)
                for (int i = vertices.Count - 2; i >= 0; i--)
                    vertices.Add(vertices[i]);
        }

        private void addVertex(Matrix4x4 _toLocal, Vector3 _pos)
        {
            Vector3 pos = _toLocal.MultiplyPoint3x4(_pos);
            vertices.Add(new XnaVector2(pos.x, pos.y));
        }

        private void updateTransform()
        {
            Vector3 pos = transform.position;
            body.SetTransform(new XnaVector2(pos.x, pos.y), transform.eulerAngles.z * Mathf.Deg2Rad);
        }
    }
}
