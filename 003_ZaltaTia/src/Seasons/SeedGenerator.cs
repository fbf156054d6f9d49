/*
 * A seed dispenser run by a small state machine whose states carry their own timings and per-frame
 * logic. Awake hands each state its owner, Start enters the closed idle state, and Update drives
 * the current state with the frame time. A light stimulus while closed and idle opens it: the
 * spiral unrolls, then the open idle state spawns a seed that keeps a reference back here. When
 * that seed is consumed the generator closes with a request to reopen, which leads to the next
 * seed. The animator is switched between its open and closed clips through a cached setter.
 */
using System;
using Swing;

namespace ZaltaTia.Seasons
{
    public abstract class SeedGenerator : BaseMonoBehaviour,
        IEventListener<LightStim>
    {
        [Asset]
        public Seed seedPrefab;

        [UnityEngine.SerializeField]
        private StateList states;
        [System.NonSerialized]
        private State[] stateArray;

        [UnityEngine.Header("internal")]
        public UnityEngine.Transform seedAttachPoint;
        public UnityEngine.Animator animator;
        public Geometry.SpiralRibbon spiral;

        static class AnimStates
        {
            /// <summary>
            /// Hashed once so Animator.Play can take the ids directly instead of names.
            /// </summary>
            public static readonly int open = UnityEngine.Animator.StringToHash( "open" );
            public static readonly int closed = UnityEngine.Animator.StringToHash( "closed" );
        }

        #region states
        private void initStates()
        {
            stateArray = new State[]
            {
                states.close,
                states.open,
                states.idleClose,
                states.idleOpen
            };

            foreach ( var state in stateArray )
            {
                state.init( this );
            }
        }

        private void selectFirsState()
        {
            // Uses setFirstState rather than the current setter because nothing is current yet and
            // the setter would call onStateExit on a null state.
            states.setFirstState( states.idleClose );
        }

        int m_animState;
        private int animState
        {
            set
            {
                // Caching the last played id lets states assign it every frame without restarting
                // the clip; StateClose does exactly that once its timer passes.
                if ( m_animState == value ) return;
                m_animState = value;
                animator.Play( value );
            }
        }

        [System.Serializable]
        protected abstract class State
        {
            public void init( SeedGenerator _owner )
            {
                owner = _owner;
            }

            protected SeedGenerator owner { get; private set; }

            /// <summary>
            /// Shared timer of the state list, meaningful only for the state that is currently
            /// active.
            /// </summary>
            protected float timeInState { get { return owner.states.currentStateTimer; } }

            public virtual void onStateEnter() { }
            public virtual void onStateExit() { }
            public virtual void onStateUpdate( float _dt ) { }

            protected StateList states { get { return owner.states; } }
        }

        [System.Serializable]
        protected class StateList
        {
            public float currentStateTimer { get; private set; }

            public StateClose close;
            public StateOpen open;
            public StateIdleClose idleClose;
            public StateIdleOpen idleOpen;

            State m_previous;
            [NotNull]
            State m_current;
            [NotNull]
            public State current
            {
                get { return m_current; }
                set
                {
                    DebugExt.AssertException( value != null, "don't set currentState to null!" );

                    // Setting the same state neither exits nor re-enters it, and keeps its timer
                    // running.
                    if ( m_current == value ) return;

                    // Order matters: the old state exits, the timer resets, then the new state
                    // enters and finds timeInState at zero.
                    m_current.onStateExit();

                    currentStateTimer = 0;
                    m_previous = m_current;

                    m_current = value;

                    m_current.onStateEnter();
                }
            }

            public State previous { get { return m_previous; } }

            internal void update( float _dt )
            {
                current.onStateUpdate( _dt );
                // The timer grows after the state's update, so a state's first update sees zero;
                // if that update switches state, the new one starts with this frame's dt already
                // counted.
                currentStateTimer += _dt;
            }

            public void setFirstState( [NotNull] State _state )
            {
                // Sets the state directly with no exit or timer reset; needs the owners set by
                // initStates, since onStateEnter may use them.
                m_current = _state;
                m_current.onStateEnter();
            }
        }

        [System.Serializable]
        protected class StateClose : State
        {
            public float time = 0.5f;
            public bool openAfterClose;

            public override void onStateUpdate( float _dt )
            {
                base.onStateUpdate( _dt );

                // Progress from 0 to 1 over time seconds; with time 0.5 and 0.25 s elapsed it is
                // 0.5, and the spiral is rolled back by feeding 1 minus it to the cursor.
                var unroll = UnityEngine.Mathf.Clamp01( timeInState / time );
                owner.spiral.unrollCursor = ( 1 - unroll ).smooth();

                if ( timeInState > time )
                {
                    owner.animState = AnimStates.closed;
                    // Holds the closed pose for 0.2 s beyond time before leaving, so with the
                    // default 0.5 the switch happens after 0.7 s.
                    if ( timeInState - time > 0.2f )
                    {
                        // Reopens when a consumed seed asked for it, otherwise rests closed.
                        states.current = openAfterClose ? states.open : (State)states.idleClose;
                    }
                }
            }

            public override void onStateExit()
            {
                base.onStateExit();
                // Cleared on every exit so a later close without that request goes to idle instead
                // of reopening.
                openAfterClose = false;
            }
        }

        [System.Serializable]
        protected class StateOpen : State
        {
            public float time = 1f;

            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.animState = AnimStates.open;
            }

            public override void onStateUpdate( float _dt )
            {
                base.onStateUpdate( _dt );

                var unroll = UnityEngine.Mathf.Clamp01( timeInState / time );
                // Unrolls from 0 to 1 over time seconds, the mirror of StateClose.
                owner.spiral.unrollCursor = unroll.smooth();

                if ( timeInState > time )
                {
                    states.current = states.idleOpen;
                }
            }
        }

        [System.Serializable]
        protected class StateIdleClose : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.animState = AnimStates.closed;
                // Forces the spiral fully rolled up, including when entered as the first state.
                owner.spiral.unrollCursor = 0;
            }
        }

        [System.Serializable]
        protected class StateIdleOpen : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                // Each entry spawns one new seed under the attach point and gives it this
                // generator so the seed can report being consumed.
                var seed = instantiate<Seed>( owner.seedPrefab, owner.seedAttachPoint, UnityEngine.Vector3.zero );
                seed.seedGenerator = owner;

            }
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();

            // Owners must be set before Start enters the first state.
            initStates();
        }

        protected override void Start()
        {
            base.Start();

            selectFirsState();
        }

        protected override void Update()
        {
            base.Update();

            states.update( UnityEngine.Time.deltaTime );
        }

        #region IEventListener<LightStim> implementation
        void IEventListener<LightStim>.onEvent( LightStim _data )
        {
            // Light only opens a generator resting closed; while opening, open or closing it is
            // ignored.
            if ( states.current != states.idleClose ) return;
            states.current = states.open;
        }
        #endregion

        public void onSeedConsumed()
        {
            // Requests a reopen so the close ends in StateOpen, whose completion spawns a new
            // seed.
            states.close.openAfterClose = true;
            states.current = states.close;
        }
    }
}
