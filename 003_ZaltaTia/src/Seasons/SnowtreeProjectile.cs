/*
 * Drives a projectile through a small state machine that is ticked from Update, with states for
 * waiting unseen, being thrown, dropping, resting on ground and melting. expulse() launches it on
 * an arc computed analytically from launch time. Each frame it shape-casts along that arc against
 * chain edges until it hits, sticks and becomes grounded; initState() skips the flight and places
 * it directly on the ground. While grounded, the Type chooses the outcome: snow and ice ask the
 * surface they stuck to whether to break, water emits a splash, and an attracting wind slides ice,
 * melts snow or resets water. A season change away from winter melts it, and melting returns it to
 * the unborn state after two seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Unity;
using Swing;
using Swing.Geometry;
using Swing.Farseer;
using Swing.Farseer.Stick;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Season and break listeners are registered only while enabled. Wind events only refresh the
    /// wind field, which the grounded state polls each frame.
    /// </summary>
    public abstract class SnowtreeProjectile : BaseMonoBehaviour
        , IEventListener<WindStim>
        , IBreakEventListener
        , ISeasonTransitionEndListener
    {
        /// <summary>
        /// Serialized state instances; Awake binds each one to this owner before any of them runs.
        /// </summary>
        [SerializeField] StateList states;

        public CarpetCollider collider;
        public StickOnShape stick;
        public FeedbackPlayer feedbackPlayer;
        public AnimatorParameters animatorParameter;
        /// <summary>
        /// Selects how the grounded state reacts on landing and under wind; None gets no reaction
        /// in either case.
        /// </summary>
        public Type type;
        public RelayBreakEvent relayBreakEvent;
        public DetachableCameraSubject subject;

        /// <summary>
        /// Holds the wind from the latest Enter stim and becomes null on any other stim state, so
        /// null means no wind is acting.
        /// </summary>
        Wind wind;
        /// <summary>
        /// Set by expulse and invoked with true when grounded is entered and with false when it is
        /// left. It is then cleared, so it reports at most one landing per throw.
        /// </summary>
        Action<SnowtreeProjectile, bool> onEnterGroundedState;

        [Serializable] public class AnimatorParameters
        {
            public static readonly int unbornHash = Animator.StringToHash("unborn");
            public static readonly int fallHash = Animator.StringToHash("fall");
            public static readonly int groundedHash = Animator.StringToHash("grounded");
            public static readonly int meltHash = Animator.StringToHash("melt");
            /// <summary>
            /// Same string as groundedHash, but this one is used with Animator.Play as a state
            /// name, while groundedHash is used as a trigger.
            /// </summary>
            public static readonly int groundedStateHash = Animator.StringToHash("grounded");
            public Animator animator;
        }

        /// <summary>
        /// Returns null when the collider reference is missing or destroyed, because Unity's bool
        /// conversion on the component fails in both cases. The result is handed to shapeCastEdge.
        /// </summary>
        private Fixture colliderFixture
        {
            get
            {
                if (!collider)
                {
                    return null;
                }
                return collider.fixture;
            }
        }

        /// <summary>
        /// Not serialized; it is rebuilt by initStates on every Awake.
        /// </summary>
        [System.NonSerialized]
        State[] stateArray;

        private void initStates()
        {
            stateArray = new State[]{ states.grounded, states.fall, states.expulse, states.unBorn, states.melt };
            foreach (var state in stateArray)
            {
                state.init(this);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            initStates();
            // setFirstState is used instead of the current setter because m_current is still null
            // here, and the setter would call onStateExit on it.
            states.setFirstState(states.unBorn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            registerCallback();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            unregisterCallback();
        }

        protected override void Update()
        {
            base.Update();
            states.update(Time.deltaTime);
        }

        private void registerCallback()
        {
            Manager.seasons.register(this as ISeasonTransitionEndListener);
            if (relayBreakEvent)
            {
                relayBreakEvent.register(this);
            }
        }

        private void unregisterCallback()
        {
            Manager.seasons.unregister(this as ISeasonTransitionEndListener);
            if (relayBreakEvent)
            {
                relayBreakEvent.unregister(this);
            }
        }

        void ISeasonTransitionEndListener.onSeasonTransitionEnd(Season _from, Season _to)
        {
            states.current.onSeasonTransitionEnd(_from, _to);
        }

        /// <summary>
        /// Order matters: position and trajectory must be set before switching state, because
        /// StateExpulse.onStateEnter captures posInit from the transform and reads trajectory.
        /// </summary>
        public void expulse(Vector2 _from, SnowtreeTrajectoryData _trajectoryData, Action<SnowtreeProjectile, bool> _onEnterGroundedState)
        {
            onEnterGroundedState = _onEnterGroundedState;
            transform.position2d(_from);
            gameObject.SetActive(true);
            states.expulse.trajectory = _trajectoryData;
            states.current = states.expulse;
        }

        /// <summary>
        /// Places the projectile on the ground without flying. It tries to stick between one unit
        /// above and four radii below (radius 0.5 reaches 2 units down). With instant set, the
        /// grounded state snaps the animator instead of triggering, and no landing feedback plays.
        /// </summary>
        public void initState(Vector2 _position)
        {
            transform.position2d(_position);
            gameObject.SetActive(true);
            stick.tryStick(_position + Vector2.up, _position - Vector2.up * stick.radius * 4.0f);
            states.grounded.param.instant = true;
            states.current = states.grounded;
        }

        void IEventListener<WindStim>.onEvent(WindStim _data)
        {
            // Any stim state other than Enter clears the wind, including exits from a different
            // wind than the stored one.
            wind = _data.state == StimEventState.Enter ? _data.wind : null;
        }

        void IBreakEventListener.onEvent(BreakQuery _event)
        {
            // Answering BreakYourself makes a grounded snow or ice projectile that queries itself
            // unstick and reset rather than break the surface.
            _event.acceptQuery = BreakQuery.QueryMode.BreakYourself;
        }

        void IBreakEventListener.onEvent(BreakEvent _event)
        {
        }

        [Serializable]
        protected abstract class State
        {
            /// <summary>
            /// Null until init runs from initStates, so states must not be used before Awake.
            /// </summary>
            protected SnowtreeProjectile owner { get; private set;}
            public virtual void onSeasonTransitionEnd(Season _from, Season _to) {}
            public void init(SnowtreeProjectile _owner) { owner = _owner; }
            public virtual void onStateEnter(){}
            public virtual void onStateExit(){}
            public virtual void onStateUpdate(float _dt){}
            protected Animator animator { get { return owner.animatorParameter.animator; } }
        }

        [Serializable] protected class StateList
        {
            public float currentStateTimer { get; private set; }

            State m_previous;
            [NotNull] State m_current;

            [NotNull] public State current
            {
                get
                {
                    return m_current;
                }
                set
                {
                    // Setting the same state is a no-op and keeps the timer running. Otherwise the
                    // old state exits, the timer resets and previous is recorded. m_current is
                    // assigned before onStateEnter, so an enter handler can switch again; grounded
                    // does this, moving straight to unBorn.
                    DebugExt.AssertException(value != null, "don't set currentState to null!");
                    if (m_current == value)
                    {
                        return;
                    }
                    m_current.onStateExit();
                    currentStateTimer = 0;
                    m_previous = m_current;
                    m_current = value;
                    m_current.onStateEnter();
                }
            }

            public State previous
            {
                get
                {
                    return m_previous;
                }
            }
            
            public StateUnborn unBorn;
            public StateGrounded grounded;
            public StateExpulse expulse;
            public StateFall fall;
            public StateMelt melt;

            /// <summary>
            /// Time is added after the update. If onStateUpdate switches state, the new state's
            /// timer starts at one frame's _dt rather than zero.
            /// </summary>
            internal void update(float _dt)
            {
                current.onStateUpdate(_dt);
                currentStateTimer += _dt;
            }

            public void setFirstState([NotNull] State _state)
            {
                // Sets the state without any exit call or timer reset; it is meant only for the
                // first state, when nothing is current yet.
                m_current = _state;
                m_current.onStateEnter();
            }
        }

        [Serializable] protected class StateMelt : State
        {
            float meltTimeLeft;
            public override void onStateEnter()
            {
                base.onStateEnter();
                animator.SetTrigger(AnimatorParameters.meltHash);
                // Two-second melt; the strict < 0 test switches to unBorn on the first frame the
                // countdown goes negative.
                meltTimeLeft = 2.0f;
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                meltTimeLeft -= _dt;
                if (meltTimeLeft < 0)
                {
                    owner.states.current = owner.states.unBorn;
                }
            }
        }

        [Serializable] protected class StateUnborn : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                // Resting state: detached, upright and inert until expulse or initState moves it
                // on.
                owner.stick.unstick();
                owner.transform.angle(0);
                animator.SetTrigger(AnimatorParameters.unbornHash);
            }
        }

        [Serializable] protected class StateGrounded : State
        {
            /// <summary>
            /// Distance in units per second moved along the stuck edge while an attracting wind
            /// acts on ice.
            /// </summary>
            public float moveSpeed = 4.0f;
            Coroutine moveCoroutine;
            /// <summary>
            /// One-shot flags: each is cleared when grounded is next entered, so they must be set
            /// again before every entry that needs them.
            /// </summary>
            public struct Param
            {
                public bool instant { get; set; }
                public bool playFeedback { get; set; }
            }

            public Param param;

            public override void onStateEnter()
            {
                base.onStateEnter();
                if (owner.onEnterGroundedState != null)
                {
                    owner.onEnterGroundedState.Invoke(owner, true);
                }
                if (param.instant)
                {
                    param.instant = false;
                    // Pending triggers are reset so they cannot fire a transition later, after
                    // Play has already jumped to the grounded state.
                    animator.ResetTrigger(AnimatorParameters.unbornHash);
                    animator.ResetTrigger(AnimatorParameters.groundedHash);
                    animator.Play(AnimatorParameters.groundedStateHash);
                }
                else
                {
                    animator.SetTrigger(AnimatorParameters.groundedHash);
                }
                if (param.playFeedback)
                {
                    param.playFeedback = false;
                    owner.feedbackPlayer.play(Feedback.bank.snowball.land);
                }

                // Snow and ice ask the surface through the stick. Accept sends a BreakEvent to it
                // and then resets; BreakYourself only resets; any other answer leaves the
                // projectile grounded. Water splashes in a radius-2 circle, and None does nothing.
                switch (owner.type)
                {
                    case Type.Snow:
                    case Type.Ice:
                        BreakQuery bq = new BreakQuery();
                        bq.queryOneshotBreak = true;
                        bq.sender = owner;
                        owner.stick.sendEvent(bq);
                        switch (bq.acceptQuery)
                        {
                            case BreakQuery.QueryMode.Accept:
                                BreakEvent be = new BreakEvent();
                                be.sender = owner;
                                owner.stick.sendEvent(be);
                                owner.stick.unstick();
                                // This nested switch runs onStateExit at once, so the callback
                                // receives true and then false within the same enter.
                                owner.states.current = owner.states.unBorn;
                                break;
                            case BreakQuery.QueryMode.BreakYourself:
                                owner.stick.unstick();
                                owner.states.current = owner.states.unBorn;
                                break;
                        }
                        break;
                    case Type.Water:
                        StimUtility.emitStim(
                            new WaterSplashStim{ state = StimEventState.Enter, sender = owner },
                            new StimParams(owner.transform.position, new CircleShape(2.0f, 0))
                            );
                        break;
                }

                // Unity's null check also skips a subject that is already destroyed. The delayed
                // destroy runs on the owner, so it stops if the owner's GameObject is deactivated
                // first.
                if (owner.subject != null)
                {
                    owner.StartCoroutine(destroySubjectWithDelay(1));
                }
            }

            private IEnumerator destroySubjectWithDelay(float _delay)
            {
                yield return Wait.forSeconds(_delay);
                UnityEngine.Object.Destroy(owner.subject);
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                if (owner.onEnterGroundedState != null)
                {
                    owner.onEnterGroundedState.Invoke(owner, false);
                    owner.onEnterGroundedState = null;
                }
                // Leaving grounded always detaches from the edge and ends any slide in progress.
                owner.stick.unstick();
                stopMoving();
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // Checked every frame while the wind attracts. startMoving ignores repeat calls,
                // so an ice slide starts only once.
                if (owner.wind && owner.wind.attract)
                {
                    switch (owner.type)
                    {
                        case Type.Ice:
                            startMoving();
                            break;
                        case Type.Snow:
                            owner.states.current = owner.states.melt;
                            break;
                        case Type.Water:
                            owner.states.current = owner.states.unBorn;
                            break;
                    }
                }
            }

            private bool isMoving()
            {
                return (object)moveCoroutine != null;
            }

            private void startMoving()
            {
                if (isMoving())
                {
                    return;
                }
                moveCoroutine = owner.StartCoroutine(move());
            }

            IEnumerator move()
            {   
                // Direction is fixed once from the spline tangent at the closest point: positive x
                // slides +1 along the edge, and zero or negative x slides -1.
                Math2d.ClosestPointToPolyLineResult closetPoint = owner.wind.spline.getClosestPoint(owner.transform.position);
                Vector3 dir = owner.wind.spline.getDirAtDistance(closetPoint.distance);
                float moveDir = dir.x > 0 ? 1 : -1;

                while (owner.wind && owner.wind.attract)
                {
                    Vector2 pos;
                    Vector2 normal;
                    // Distance per frame is moveSpeed times deltaTime; for example 4 × 0.02 gives
                    // 0.08 units.
                    var result = owner.stick.moveAlongEdge(moveDir * moveSpeed * Time.deltaTime, 0, false, out pos, out normal);
                    if (!result)
                    {
                        // Wait one frame so the handle is assigned before it is cleared.
                        yield return null;
                        break;
                    }
                    owner.transform.position2d(pos);
                    yield return null;
                }

                // Clears the handle once the wind stops attracting or the edge runs out, so a
                // later attraction can start a new slide.
                stopMoving();
            }

            private void stopMoving()
            {
                if (moveCoroutine == null)
                {
                    return;
                }
                owner.StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }

            public override void onSeasonTransitionEnd(Season _from, Season _to)
            {
                base.onSeasonTransitionEnd(_from, _to);
                // Any season other than winter melts a grounded projectile; the other states
                // ignore season changes.
                if (_to != Season.Winter)
                {
                    owner.states.current = owner.states.melt;
                }
            }
        }

        [Serializable] protected class StateExpulse : State
        {
            public float speed = 1.0f;

            internal SnowtreeTrajectoryData trajectory;
            
            Vector2 gravity;
            Vector2 velocity;
            Vector2 posInit;
            float time;
            ShapeCastResult shapeCast;

            public override void onStateEnter()
            {
                base.onStateEnter();
                animator.SetTrigger(AnimatorParameters.fallHash);

                // Gravity is scaled from a base of -10; for example, trajectory.gravity 0.5 gives
                // (0, -5).
                gravity = new Vector2(0.0f, -10.0f) * trajectory.gravity;
                velocity = trajectory.getDir() * trajectory.impulse;
                posInit = owner.transform.position2d();
                time = 0.0f;
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // Positions are evaluated from the launch point and elapsed time rather than
                // integrated, so the step never drifts. The cast covers the segment between time
                // and time + _dt.
                Vector2 currentPosition = PhysicsUtility.getProjectilePosition(posInit, velocity, gravity, time);
                Vector2 nextPosition = PhysicsUtility.getProjectilePosition(posInit, velocity, gravity, time + _dt);
                time += _dt;

                bool hit = false;
                shapeCast = owner.stick.shapeCastEdge(
                    currentPosition, nextPosition, EdgeType.All, true, owner.colliderFixture, -1,
                    filterCollision
                    );
                if (shapeCast.success)
                {
                    hit = true;
                    // On a hit, the projectile is placed at the time-of-impact pose instead of the
                    // unobstructed next point.
                    nextPosition = shapeCast.posAtTOI;
                }
                owner.transform.position2d(nextPosition);
                if (hit)
                {
                    owner.stick.stick(shapeCast);
                    // Landing feedback is requested only after flight, so initState placements
                    // stay silent.
                    owner.states.grounded.param.playFeedback = true;
                    owner.states.current = owner.states.grounded;
                }
            }

            /// <summary>
            /// Only chain edges count as hits. An edge whose material turns off projectile casting
            /// is ignored, while edges with no material are accepted.
            /// </summary>
            bool filterCollision(Fixture _fixture, int _childIndex)
            {
                if (_fixture.Shape.ShapeType != ShapeType.Chain)
                {
                    return false;
                }
                ChainEdge edge = new ChainEdge(_fixture, _childIndex);
                GameMaterial gameMaterial = edge.gameMaterial;
                if (gameMaterial && gameMaterial.isCastingProjectile == false)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Drops the projectile straight onto the ground below its stick point, moving at a
        /// constant speed while rotating back to angle zero.
        /// </summary>
        [Serializable] protected class StateFall : State
        {
            public float speed = 1.0f;

            Vector2 startPos;
            Vector2 endPos;
            Angle startAngle;
            Angle endAngle;
            float timeLeft;
            float time;
            ShapeCastResult shapeCast;

            public override void onStateEnter()
            {
                base.onStateEnter();

                startPos = owner.transform.position2d();
                Vector2 origin = owner.stick.transform.position2d();
                // Casts 10 units downward from the stick transform. The offset keeps the
                // projectile at the same displacement from the stick point when it lands.
                Vector2 p2 = origin - Vector2.up * 10.0f;
                Vector2 offset = startPos - origin;

                shapeCast = owner.stick.shapeCastEdge(
                    origin, p2, EdgeType.All, true, owner.colliderFixture, -1
                    );
                endPos = shapeCast.posAtTOI + offset;
                startAngle = new Angle(owner.transform.angle()).wrapped;
                endAngle = new Angle(0);

                float distance = Vector2.Distance(startPos, endPos);
                // Duration is distance divided by speed; for example, 3 units at speed 1 takes 3
                // seconds.
                time = timeLeft = distance / speed;

                animator.SetTrigger(AnimatorParameters.fallHash);
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                timeLeft -= Time.deltaTime;
                // t rises from 0 to 1 as the countdown runs out; with time 2 and timeLeft 0.5, t
                // is 0.75.
                float t = 1.0f - Mathf.Clamp01(timeLeft / time);
                owner.transform.position2d(Vector2.Lerp(startPos, endPos, t));
                owner.transform.angle(Angle.lerp(startAngle,endAngle, t));
                if (timeLeft < 0)
                {
                    // Sticks using the cast made on entry, so the target is not re-evaluated
                    // during the fall.
                    owner.stick.stick(shapeCast);
                    owner.states.current = owner.states.grounded;
                }
            }
        }

        public enum Type
        {
            None,
            Snow,
            Ice,
            Water,
        }
    }

    [Serializable] public struct SnowtreeTrajectoryData
    {
        public Angle angle;
        public float gravity;
        public float impulse;
        public bool mirrored;

        /// <summary>
        /// Mirroring reflects the angle across the vertical, for example 30° becomes 150°, which
        /// flips the horizontal direction of the launch.
        /// </summary>
        public Vector2 getDir()
        {
            if (mirrored)
            {
                return(Angle.pi - angle).toDirection();
            }
            return angle.toDirection();
        }
    }
}
