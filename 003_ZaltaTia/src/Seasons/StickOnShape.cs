/*
 * Keeps a circle of `radius` attached to one edge of a chain fixture and moves it along that edge
 * and its neighbours. Shape casts, filtered by `shapeCastEdgeCallback` through the shared `filter`
 * struct, find the edges to attach to. `stick` records the `StickEdge` and an `EdgeProgress` on
 * it, then sends Enter and Exit events to the fixture owner's game object and to `onStick`.
 * `moveAlongEdge` lets `StickEdge.moveAlong` advance the progress, asking `edgeTransitionCallback`
 * at each transition whether to go on. The per-move fields it sets beforehand decide when the
 * shape falls off. Position, normal and move methods need the shape to be stuck, because they read
 * `stickEdge` directly.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using InControl;
using JetBrains.Annotations;
using Swing.Farseer;
using Swing.Farseer.Stick;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Subclasses drive it by calling `tryStick` or `stick` first, then `checkStick` and
    /// `moveAlongEdge` while stuck.
    /// </summary>
    public abstract class StickOnShape : BaseMonoBehaviour
    {
        // Configuration

        [Header("Shape")]
        public float radius = 0.5f;

        /// <summary>
        /// When set, every edge found by `checkChainTransition` is treated as Floor, and bowl
        /// transitions always continue.
        /// </summary>
        public bool walkOnWall;

        [Header("Edge Transition")]
        public float ledgeUnstickMinSpeed = 1f;
        /// <summary>
        /// While the current edge is a wall, this makes every transition continue except the end of
        /// the chain, which unsticks whatever the speed.
        /// </summary>
        public bool slideOnWall = true;
        /// <summary>
        /// When false, a linear-to-hill transition always continues.
        /// </summary>
        public bool unstickOnHillDependingSpeed = true;

        /// <summary>
        /// Built with radius 0.5, then set to `radius` in `Awake`; `shapeCastEdge` may swap the
        /// radius for one cast and restore it.
        /// </summary>
        private readonly CircleShape circleShape = new CircleShape(0.5f, 0);
        /// <summary>
        /// Both callbacks are stored once in the constructor, so each cast or move reuses one
        /// delegate object instead of converting the method group again.
        /// </summary>
        private readonly ShapeCastCallback m_shapeCastEdgeCallback;
        private readonly StickEdge.EdgeTransitionCallback m_edgeTransitionCallback;

        /// <summary>
        /// Invoked after the game-object event, for both Enter and Exit.
        /// </summary>
        public delegate void OnStick(StickEvent.State _state, Fixture _fixture);
        public OnStick onStick;

        /// <summary>
        /// Lets `checkChainTransition` ignore a wall whose segment does not cross the current path,
        /// but only when that wall borders a ceiling edge.
        /// </summary>
        public bool ignoreNotCrossingWall { get; set; }

        // Read-only

        private EdgeProgress edgeProgress;

        /// <summary>
        /// Per-move flags: `moveAlongInternal` resets them and `edgeTransitionCallback` reads or
        /// clears them during `moveAlong`.
        /// </summary>
        private bool keepSticking;
        private float moveSpeed;
        private bool allowUnstick;
        /// <summary>
        /// Fixture held at the start of a move, compared afterwards to detect a switch to another
        /// fixture.
        /// </summary>
        private Fixture prevFixture;

        /// <summary>
        /// A single reused instance: `sender` and `state` are overwritten before every send.
        /// </summary>
        private readonly StickEvent stickEvent = new StickEvent();

        // Accessors

        public bool isSticked { get { return stickEdge != null; } }
        /// <summary>
        /// Null whenever the shape is not stuck; `unstick` clears it.
        /// </summary>
        public StickEdge stickEdge { get; private set; }

        // Constructors

        public StickOnShape()
        {
            m_edgeTransitionCallback = edgeTransitionCallback;
            m_shapeCastEdgeCallback = shapeCastEdgeCallback;
        }

        // Methods

        protected override void Awake()
        {
            base.Awake();
            // Only here is the cast shape synced with `radius`; a later change to `radius` reaches
            // it only when a custom-radius cast restores it.
            circleShape.Radius = radius;
        }

        public void unstick()
        {
            if (stickEdge != null)
            {
                // The Exit event is sent before `stickEdge` is cleared, so it still carries the
                // old fixture.
                sendStickEvent(StickEvent.State.Exit, stickEdge.fixture);
                stickEdge = null;
            }
        }

        public void stick(ShapeCastResult _castResult)
        {
            // `posAtTOI` is the circle position at the moment of impact, later projected onto the
            // edge.
            stick(new StickEdge(_castResult.fixture, _castResult.index), _castResult.posAtTOI);
        }

        public void stick(StickEdge _edge, Vector2 _posAtTOI)
        {
            Vector2 contactPoint, contactNormal;
            // Turns the circle centre into a point and normal on the edge, which `getProgress`
            // then converts into progress along it.
            _edge.computeContact(_posAtTOI, out contactPoint, out contactNormal);
            stick(_edge, contactPoint, contactNormal);
        }

        public void stick(StickEdge _edge, Vector2 _contactPoint, Vector2 _contactNormal)
        {
            // Sticking again, even to the same edge, first sends Exit for the old edge and then
            // Enter for the new one.
            unstick();

            keepAllowEdgeTransitionning = true;

            stickEdge = _edge;
            edgeProgress = stickEdge.getProgress(_contactPoint, _contactNormal);

            sendStickEvent(StickEvent.State.Enter, stickEdge.fixture);
        }

        // Events

        private void sendStickEvent(StickEvent.State _state, Fixture _fixture)
        {
            stickEvent.sender = this;
            stickEvent.state = _state;
            _fixture.owner.gameObject.sendEvent(stickEvent, true, false);

            if (onStick != null)
                onStick(_state, _fixture);
        }

        [PublicAPI]
        public void sendEvent([NotNull] EventData _event)
        {
            // Forwards to the stuck fixture's owner only; when not stuck the event is dropped.
            if (!isSticked)
                return;

            stickEdge.fixture.owner.gameObject.sendEvent(_event, false, false);
        }

        // Position related

        public bool checkStick([CanBeNull] EdgeType? _edgeType = null)
        {
            if (!isSticked)
                return false;

            // Refreshes the edge before testing it, so a moved or removed fixture is seen. A
            // failed check returns false but does not unstick.
            stickEdge.update();
            if (!stickEdge.isValid)
                return false;

            if (_edgeType.HasValue && _edgeType.Value != stickEdge.type)
                return false;

            return true;
        }

        public bool checkStickAndUpdateTransform(EdgeType? _edgeType)
        {
            if (!checkStick(_edgeType))
                return false;

            // `checkStick` has just updated the edge, so updating again is skipped.
            updateTransform(false);

            return true;
        }

        /// <summary>
        /// Compute pos. Use computePosAndNormal is normal is also needed.
        /// </summary>
        public Vector2 computePos()
        {
            Vector2 pos, normal;
            computePosAndNormal(out pos, out normal);
            return pos;
        }

        /// <summary>
        /// Compute normal. Use computePosAndNormal is pos is also needed.
        /// </summary>
        public Vector2 computeNormal()
        {
            Vector2 pos, normal;
            computePosAndNormal(out pos, out normal);
            return normal;
        }

        public Vector2 computeDirection()
        {
            // The direction along the surface is the normal turned by `perpendicular`, so its sign
            // follows that extension's rotation.
            return computeNormal().perpendicular();
        }

        /// <param name="_pos">in absolute space</param>
        /// <param name="_normal">normalized</param>
        public void computePosAndNormal(out Vector2 _pos, out Vector2 _normal)
        {
            // `getPosNormal` yields the point on the edge; pushing it out by `radius` along the
            // normal gives the circle centre. Example: point (2,0), normal (0,1), radius 0.5 gives
            // (2,0.5).
            stickEdge.getPosNormal(edgeProgress, out _pos, out _normal);

            // Apply shape offset
            _pos += _normal * radius;
        }

        public void computePosAndNormal(ShapeCastResult _castResult, out Vector2 _pos, out Vector2 _normal)
        {
            // This form does not read the current stick state, so it also works before sticking.
            StickEdge.computePosAndNormal(_castResult, radius, out _pos, out _normal);
        }

        /// <summary>
        /// Update transform
        /// Expect stick edge to be up to date
        /// </summary>
        /// <param name="_updateEdge">update the stick edge ? set it to false if already updated, to save performance.</param>
        public void updateTransform(bool _updateEdge = true)
        {
            if (_updateEdge)
                stickEdge.update();

            Vector2 pos, normal;
            computePosAndNormal(out pos, out normal);

            // Keeps the existing z and turns the object so its local up follows the surface
            // normal.
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            transform.up = normal;
        }

        // Movement

        /// <summary>Keep alignedToSurface along the surface while moving of 'distance' units</summary>
        /// <param name="_distance">pass in the desired distance on the 1st pass, and the distance that could not be traversed afterwards</param>
        /// <returns>success</returns>
        public bool moveAlongEdge(float _distance, float _speed, bool _allowUnstick, out Vector2 _pos, out Vector2 _normal)
        {
            // A false result means the shape left the edge: it is already unstuck, and `_pos` was
            // extended past the edge end.
            moveAlongInternal(_distance, _speed, _allowUnstick, out _pos, out _normal);
            return keepSticking;
        }

        /// <summary>
        /// Gets a value indicating whether the edge transitionning is allowed.
        /// </summary>
        /// <value><c>true</c> if keep allow edge transitionning; otherwise, <c>false</c>.</value>
        public bool keepAllowEdgeTransitionning { get; private set; }

        private void moveAlongInternal(float _distance, float _speed, bool _allowUnstick, out Vector2 _pos, out Vector2 _normal)
        {
            // Requires being stuck; the edge is refreshed before moving so progress is measured on
            // its current geometry.
            stickEdge.update();

            // The start position becomes the start of the crossing cast in `checkChainTransition`.
            var backup = (Vector2)transform.position;

            keepAllowEdgeTransitionning = true;
            keepSticking = true;
            // The sign of the speed is dropped; only its size is compared with
            // `ledgeUnstickMinSpeed`.
            moveSpeed = Mathf.Abs(_speed);
            allowUnstick = _allowUnstick;
            prevFixture = stickEdge.fixture;

            // Let's move !
            var moveDistRemaining = _distance;
            // `moveAlong` advances `edgeProgress` along the chain and leaves in
            // `moveDistRemaining` the distance it could not cover, calling the transition callback
            // at each edge change.
            stickEdge.moveAlong(ref edgeProgress, ref moveDistRemaining, radius, m_edgeTransitionCallback);

            computePosAndNormal(out _pos, out _normal);

            // Send events
            if (keepSticking)
            {
                // If the move crossed onto another fixture, listeners get Exit for the old one and
                // Enter for the new one.
                if (prevFixture != stickEdge.fixture)
                {
                    sendStickEvent(StickEvent.State.Exit, prevFixture);
                    sendStickEvent(StickEvent.State.Enter, stickEdge.fixture);
                }
            }

            prevFixture = null;

            if (!keepSticking)
            {
                // The remaining distance is added along the edge direction before `unstick`,
                // because `unstick` clears `stickEdge`.
                _pos += stickEdge.dir * moveDistRemaining;
                unstick();
            }
            else
            {
                // Casts from the start to the new position for floor or wall edges the path
                // crossed. Only the updated `_pos` and `_normal` matter; the return value is
                // ignored.
                checkChainTransition(backup, _pos, ref _pos, ref _normal);
            }
        }

        /// <summary>
        /// Returning true lets `moveAlong` continue onto the next edge; false stops the move at the
        /// current one.
        /// </summary>
        private bool edgeTransitionCallback(EdgeTransitionType _transitionType, EdgeProgress _edgeProgress,
            float _moveDistanceRemaining, bool _forward)
        {
            if (slideOnWall && stickEdge.type == EdgeType.Wall)
            {
                switch (_transitionType)
                {
                    case EdgeTransitionType.EndOfChain:
                        keepSticking = false;
                        return false;
                    default:
                        return true;
                }
            }

            switch (_transitionType)
            {
                case EdgeTransitionType.HillToLinear:
                    {
                        return true;
                    }

                case EdgeTransitionType.LinearToHill:
                    {
                        if (!unstickOnHillDependingSpeed)
                            return true;

                        // The neighbour is taken in the direction of travel: `next` forwards,
                        // `prev` backwards.
                        var neighbor = _forward ? stickEdge.next : stickEdge.prev;
                        if (neighbor.edgeType != EdgeType.Floor)
                        {
                            // Below the speed threshold, or when unsticking is not allowed, the
                            // shape stays stuck and stops at the hill edge.
                            if (allowUnstick && moveSpeed > ledgeUnstickMinSpeed)
                                keepSticking = false;

                            return false;
                        }

                        return true;
                    }

                case EdgeTransitionType.Bowl:
                    {
                        if (walkOnWall)
                            return true;

                        var neighbor = _forward ? stickEdge.next : stickEdge.prev;
                        // The result is kept in `keepAllowEdgeTransitionning`, which stays false
                        // until the next move or stick resets it.
                        keepAllowEdgeTransitionning = (neighbor.edgeType != EdgeType.Wall);
                        return keepAllowEdgeTransitionning;
                    }

                case EdgeTransitionType.EndOfChain:
                    {
                        // At a chain end the move always stops; the shape only falls off if it is
                        // allowed to and is fast enough.
                        if (allowUnstick && moveSpeed > ledgeUnstickMinSpeed)
                            keepSticking = false;

                        return false;
                    }

                default:
                    throw new System.ArgumentOutOfRangeException("_transitionType");
            }
        }

        // -------------------------------------------------------------------------
        // Stick on ground
        // -------------------------------------------------------------------------

        public bool tryStick(Vector2 _startPos, Vector2 _endPos)
        {
            // Expects the shape not to be stuck. Only floor edges are accepted, so walls and
            // ceilings on the path are skipped.
            DebugExt.Assert(!isSticked, "already sticking");

            var result = shapeCastEdge(_startPos, _endPos, EdgeType.Floor);
            if (result.success)
            {
                stick(result);
                return true;
            }

            return false;
        }

        // -------------------------------------------------------------------------
        // Shape cast Edge
        // -------------------------------------------------------------------------

        private struct FilterParams
        {
            public Vector2 shapeCastDir;                                // assigned
            public EdgeType edgeTypeMask;                               
            public bool excludeStickingFixture;                         // set at last second.
            public Fixture excludedFixture;
            public int excludedEdgeIndex;
            public ShapeCastCallback customFilterCallback;
        }
        /// <summary>
        /// One shared instance, so a cast started from inside the custom filter would overwrite the
        /// settings of the outer cast.
        /// </summary>
        private FilterParams filter;

        private bool checkChainTransition(Vector2 _startPos, Vector2 _endPos, ref Vector2 _pos, ref Vector2 _normal)
        {
            // This runs while stuck, so the default cast skips the current fixture and any fixture
            // connected to it.
            var result = shapeCastEdge(_startPos, _endPos, EdgeType.Floor | EdgeType.Wall);
            if (!result.success)
            {
                return false;
            }

            var newEdge = new StickEdge(result.fixture, result.index);
            if (walkOnWall)
            {
                newEdge.type = EdgeType.Floor;
            }

            switch (newEdge.type)
            {
                case EdgeType.Floor:
                    {
                        // Sticking to the floor edge sends Exit and Enter and moves the shape to
                        // the hit position on it.
                        stick(newEdge, result.posAtTOI);
                        computePosAndNormal(out _pos, out _normal);
                        return true;
                    }

                case EdgeType.Wall:
                    {
                        if (ignoreNotCrossingWall)
                        {
                            // The wall test runs only when the wall touches a ceiling edge at
                            // either end.
                            if ((newEdge.next.exists && newEdge.next.edgeType == EdgeType.Ceiling) || (newEdge.prev.exists && newEdge.prev.edgeType == EdgeType.Ceiling)) // cause ceiling edges are stick on right side, and prev and next are right/left respectively
                            {
                                // The start is moved back onto the surface by `radius`, and
                                // `normal` here is the surface normal turned to lie along the
                                // surface.
                                var start = _startPos - _normal * radius;
                                var normal = _normal.perpendicular();

                                // The two cross products have the same sign when both wall
                                // endpoints lie on one side of the line through the start along
                                // the surface. The wall then does not cross that line and is
                                // ignored.
                                var result_ = normal.cross(start - newEdge.p0) * normal.cross(start - newEdge.p1);
                                if (result_ > 0)
                                {
                                    return false;
                                }
                            }
                        }

                        Vector2 contactPoint, contactNormal;
                        // A wall is not stuck to: the contact is computed on the current
                        // `stickEdge` at the hit position, so the shape stays on its edge with its
                        // progress moved to that point.
                        stickEdge.computeContact(result.posAtTOI, out contactPoint, out contactNormal);

                        edgeProgress = stickEdge.getProgress(contactPoint, contactNormal);

                        computePosAndNormal(out _pos, out _normal);
                        return true;
                    }

                default:
                    // `newEdge.type` is expected to be Floor or Wall here, given the cast mask.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public ShapeCastResult shapeCastEdge(Vector2 _startPos, Vector2 _endPos, EdgeType _edgeTypeMask = EdgeType.All, bool _excludeStickingFixture = true, [CanBeNull] Fixture _excludedFixture = null, int _excludedEdgeIndex = -1,
            [CanBeNull] ShapeCastCallback _customFilterCallback = null, float? _customRadius = null)
        {
            // Used by the back-face test; if start equals end, Unity's `normalized` gives a zero
            // vector.
            filter.shapeCastDir = (_endPos - _startPos).normalized;
            filter.edgeTypeMask = _edgeTypeMask;
            // The exclusion is turned off when not stuck, because the callback reads `stickEdge`
            // to apply it.
            filter.excludeStickingFixture = _excludeStickingFixture && stickEdge != null;
            filter.excludedFixture = _excludedFixture;
            filter.excludedEdgeIndex = _excludedEdgeIndex;
            filter.customFilterCallback = _customFilterCallback;

            ShapeCastParams param;
            param.startPos = _startPos;
            param.endPos = _endPos;
            param.depth = transform.position.z;

            // A custom radius changes the shared shape only for this cast; it is restored to
            // `radius` right after.
            if (_customRadius.HasValue)
                circleShape.Radius = _customRadius.Value;

            param.shape = circleShape;
            param.collisionGroup = CollisionGroup.NoCollision;
            param.callback = m_shapeCastEdgeCallback;
            param.includeOverlappedShape = false;

            var result = PhysicsWorld.collision.shapeCast(ref param);

            if (_customRadius.HasValue)
                circleShape.Radius = radius;

            return result;
        }

        private bool shapeCastEdgeCallback(Fixture _fixture, int _childIndex)
        {
            // Only chain shapes can be stuck to, so every other shape is rejected.
            if (_fixture.Shape.ShapeType != ShapeType.Chain)
                return false;

            // don't collide with platform that player currently sticks
            if (filter.excludeStickingFixture && stickEdge.isConnectedToFixture(_fixture))
                return false;            

            // don't collide with excluded fixture (ex: it can be targeted player in platform collision)
            if (_fixture == filter.excludedFixture)
            {
                // A negative index excludes the whole fixture; otherwise only that edge of it.
                if (filter.excludedEdgeIndex < 0 || _childIndex == filter.excludedEdgeIndex)
                    return false;
            }

            var globalEdgeDir = ChainEdge.getDir(_fixture, _childIndex);   

            // exclude back facing edge
            if (!CollisionUtil.facesTowardCast(filter.shapeCastDir, globalEdgeDir))
                return false;

            // filter edgeTypeMask
            if (filter.edgeTypeMask != EdgeType.All)
            {
                var edgeType = StickEdge.getEdgeType(_fixture, _childIndex, globalEdgeDir);
                // The mask is a set of flags: an edge passes if its type is any of them.
                if ((filter.edgeTypeMask & edgeType) == 0)
                    return false;
            }

            // call custom filter callback
            if (filter.customFilterCallback != null)
            {
                if (!filter.customFilterCallback(_fixture, _childIndex))
                    return false;
            }

            return true;
        }
    }
}
