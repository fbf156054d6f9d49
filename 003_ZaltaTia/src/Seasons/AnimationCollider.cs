/*
 * Builds a Farseer chain collider whose points follow a list of puppet bones, redrawn every frame
 * in the collider's own position-and-rotation frame. Awake or OnEnable create the shape and a body
 * in PhysicsWorld.world the first time; after that, Update refills the same vertex list and moves
 * the body to the transform. The collision side decides whether the chain runs through the bones
 * forwards, backwards, or out and back, with optional extrusion offsetting the points. Disabling
 * only switches the body off, while destroying removes it from the world.
 */
namespace ZaltaTia.Seasons {
    using FarseerPhysics.Common;
    using FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;
    using UnityEngine;
    using Swing.Farseer;
    using Swing;
    using Vector2 = Microsoft.Xna.Framework.Vector2;
    using Vector3 = UnityEngine.Vector3;
    using FarseerPhysics.Collision.Shapes;
    using Swing.PatchAnimation;

    public abstract class AnimationCollider : BaseMonoBehaviour, ICollider, IFixtureEdgeContainer, IEventListener<StickEvent> {

        public enum ExtrusionMode {
            AlongY,
            AlongBoneNormal
        }

        void IEventListener<StickEvent>.onEvent(StickEvent _stick) {
            users.registerUser(_stick);
        }

        ColliderUserList ICollider.users {
            get { return users; }
        }

        public CollisionGroup collisionGroup;

        public Swing.Geometry.RibbonCollider.CollisionSide collisionSide = Swing.Geometry.RibbonCollider.CollisionSide.TopOnly;
        public PuppetBone[] bones;
        public float extrusion = 0f;
        public ExtrusionMode extrusionMode = ExtrusionMode.AlongY;
        public GameMaterial gameMaterial;
        public ChainShape shape { get; private set; }
        /// <summary>
        /// A single list reused for every rebuild: createShape assigns it to shape.Vertices, and
        /// updateShape clears and refills it.
        /// </summary>
        readonly Vertices vertices = new Vertices();
        protected Body body { get; private set; }
        public Fixture fixture { get; private set; }
        public readonly ColliderUserList users = new ColliderUserList();

        protected override void Awake() {
            base.Awake();
            // A component that is disabled at Awake builds nothing here; OnEnable creates the
            // shape and body once it is enabled.
            if (!enabled) return;
            if (shape == null) {
                createShape();
                createBody();
            }
            else {
                updateShape();
                updateBody();
            }
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Unity runs Awake before the first OnEnable, so on a normal start the body already
            // exists here and only the shape is refreshed.
            if (body != null) {
                updateShape();
                body.Enabled = true;
            }
            else {
                if (shape == null)
                    createShape();
                createBody();
            }
        }

        protected override void OnDisable() {
            base.OnDisable();

            if (body != null)
                body.Enabled = false;
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            if (body != null) {
                PhysicsWorld.world.RemoveBody(body);
                body = null;
            }
        }

        protected override void Update() {
            base.Update();

            updateShape();
            updateBody();
        }

        void createShape() {
            shape = new ChainShape();

            shape.Vertices = vertices;
            updateShape();
        }

        void updateShape() {
            // Inverse of position and rotation only, with scale left out, so bone points keep
            // world-sized distances, which fits the body being placed with position and angle
            // alone.
            Matrix4x4 meshInverseMatrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

            // Extrusion is skipped when it is about zero, and its length is scaled by
            // lossyScale.x. For example, extrusion 0.5 at scale 2 offsets each point by 1 unit.
            bool useExtrusion = !extrusion.approx(0f);
            float extrusionAlongBoneNormalMagnitude = extrusion * transform.lossyScale.x;
            switch (collisionSide) {
                case Swing.Geometry.RibbonCollider.CollisionSide.TopOnly: {
                        int numBones = bones.Length;
                        vertices.Clear();
                        vertices.Capacity = numBones;
                        // In the one-sided cases the mode only chooses each bone's up vector or
                        // world up as the offset direction.
                        bool createExtrusion = extrusionMode == ExtrusionMode.AlongBoneNormal;
                        for (int bi = 0; bi < numBones; bi++) {
                            PuppetBone bone = bones[bi];
                            Vector3 bonePosition = bone.transform.position;
                            Vector3 boneOrthogonalizedPosition = meshInverseMatrix.MultiplyPoint3x4(bonePosition);
                            if (useExtrusion) {
                                Vector3 boneDirection = createExtrusion ? bone.transform.up : Vector3.up;
                                // The offset is added after the point is already in local
                                // coordinates, using the chosen direction as it is.
                                boneOrthogonalizedPosition += boneDirection * extrusionAlongBoneNormalMagnitude;
                            }
                            vertices.Add(boneOrthogonalizedPosition);
                        }
                        break;
                    }
                case Swing.Geometry.RibbonCollider.CollisionSide.BottomOnly: {
                        int numBones = bones.Length;
                        vertices.Clear();
                        vertices.Capacity = numBones;
                        bool createExtrusion = extrusionMode == ExtrusionMode.AlongBoneNormal;
                        // Walks the bones from last to first, so the chain runs the opposite way
                        // from TopOnly.
                        for (int bi = numBones - 1; bi >= 0; bi--) {
                            PuppetBone bone = bones[bi];
                            Vector3 bonePosition = bone.transform.position;
                            Vector3 boneOrthogonalizedPosition = meshInverseMatrix.MultiplyPoint3x4(bonePosition);
                            if (useExtrusion) {
                                Vector3 boneDirection = createExtrusion ? bone.transform.up : Vector3.up;
                                boneOrthogonalizedPosition += boneDirection * extrusionAlongBoneNormalMagnitude;
                            }
                            vertices.Add(boneOrthogonalizedPosition);
                        }
                        break;
                    }
                case Swing.Geometry.RibbonCollider.CollisionSide.DoubleSided:
                    if (!useExtrusion) {
                        int numBonesJoints = bones.Length;
                        // Out and back without extrusion. With 3 bones this gives 5 points,
                        // P0,P1,P2,P1,P0, and the last bone is not repeated.
                        int numBones = numBonesJoints * 2 - 1;
                        vertices.Clear();
                        vertices.Capacity = numBones;
                        for (int bi = 0; bi < numBonesJoints; bi++)
                            vertices.Add(meshInverseMatrix.MultiplyPoint3x4(bones[bi].transform.position));
                        for (int jointDupei = 1; jointDupei < numBonesJoints; jointDupei++)
                            vertices.Add(vertices[numBonesJoints - 1 - jointDupei]);
                    } else {
                        int numBonesJoints = bones.Length;
                        // With extrusion the chain is a closed loop: N bone points, then N offset
                        // points in reverse order, then the first point again, for 2N+1 in total.
                        int numBones = numBonesJoints * 2 + 1;
                        vertices.Clear();
                        vertices.Capacity = numBones;
                        for (int bi = 0; bi < numBonesJoints; bi++)
                            vertices.Add(meshInverseMatrix.MultiplyPoint3x4(bones[bi].transform.position));
                        switch (extrusionMode) {
                            case ExtrusionMode.AlongY: {
                                    // World down is turned into the collider's frame and scaled,
                                    // so with 3 bones the points are P0,P1,P2,P2+d,P1+d,P0+d,P0.
                                    Vector2 extrusionDelta = meshInverseMatrix.MultiplyVector(-Vector3.up) * extrusionAlongBoneNormalMagnitude;
                                    for (int boneDestinationJoint = 0; boneDestinationJoint < numBonesJoints; boneDestinationJoint++)
                                        vertices.Add(vertices[numBonesJoints - 1 - boneDestinationJoint] + extrusionDelta);
                                    vertices.Add(vertices[0]);
                                    break;
                                }
                            case ExtrusionMode.AlongBoneNormal: {
                                    // Walks from the last bone back. Each point is moved along
                                    // +up, and its -up counterpart is appended, giving
                                    // P0+,P1+,P2+,P2-,P1-,P0- for 3 bones. vertices[0] is moved in
                                    // the final pass, so the closing point repeats P0+.
                                    for (int boneDestinationJoint = 0; boneDestinationJoint < numBonesJoints; boneDestinationJoint++) {
                                        int boneSourceIndex = numBonesJoints - 1 - boneDestinationJoint;
                                        PuppetBone bone = bones[boneSourceIndex];
                                        Vector2 boneDirection = bone.transform.up;
                                        Vector2 posDir = vertices[boneSourceIndex];
                                        Vector2 negDir = posDir - (boneDirection * extrusionAlongBoneNormalMagnitude);
                                        posDir += boneDirection * extrusionAlongBoneNormalMagnitude;
                                        vertices[boneSourceIndex] = posDir;
                                        vertices.Add(negDir);
                                    }
                                    vertices.Add(vertices[0]);
                                    break;
                                }
                            default:
                                throw new System.IndexOutOfRangeException("extrusionMode");
                        }
                    }
                    break;
            }
            // When the transform is flipped on X, the whole list is reversed after any of the
            // cases above, which turns the chain's direction around.
            if (transform.isFlippedX())
                vertices.Reverse(0, vertices.Count);
        }

        void createBody() {
            DebugExt.AssertException(PhysicsWorld.world != null, "PhysicsWorld is null!");
            body = new Body(PhysicsWorld.world);
            updateTransform();
            // The body is placed first, and then this component is passed as the fixture's user
            // data along with the shared shape.
            fixture = body.CreateFixtureNoShapeClone(shape, this);
            CollisionGroupUtility.setCollisionGroup(body, collisionGroup);
        }

        void updateBody() {
            updateTransform();
        }

        void updateTransform() {
            // A global Farseer setting chooses between moving the body while ignoring contacts and
            // a plain SetTransform.
            if (FarseerPhysics.Settings.setTransformByIgnoringContact)
                body.SetTransformIgnoreContacts(transform.position, transform.angle());
            else
                body.SetTransform(transform.position, transform.angle());
        }

        public GameMaterial getGameMaterial(int _edgeIndex) {
            // The edge index is not used. An unset or destroyed material falls back to the default
            // from Manager.data.
            if (!gameMaterial) return Manager.data.defaultGameMaterial; // in case it wasnt set
            return gameMaterial;
        }

        public bool isOpen(int _edgeIndex) {
            return false;
        }
    }

}
