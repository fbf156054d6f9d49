/*
 * Runs a bumper spirit with two independent state machines on one GameObject. A body machine
 * (idle, hidden, bounce, destroy) drives animation and feedback, and a move machine (idle wander,
 * waiting for a fear to pass, reaching the spawn point, reaching a fear, orbiting, following a
 * pattern, wrapping) drives position. Public methods and incoming events switch the move state,
 * and several move states switch the body state when they are entered or left. Awake binds every
 * state to its owner before choosing the first states, and Update steps the move machine before
 * the body machine. Bounces are agreed with the touching object through a BounceQuery, and an
 * animator proxy reports when the bounce animation ends.
 */
using System;
using System.Linq;
using UnityEngine;
using Swing;
using Perlin = Swing.Perlin;

namespace ZaltaTia.Seasons
{
	public abstract class SpiritBumper : BaseMonoBehaviour, IEventListener<TriggerData>, IEventListener<DestroyEvent>, IEventListener<WrapMoveEvent>
	{
		//-----------------------
		// Public members
		//-----------------------
		public  StartState startState;

		[Header("internal")]
		public  AnimParams animParams;

		public  FeedbackPlayer feedbackPlayer;

		/// <summary>
		/// Anchor for the spawn, orbit and proximity behaviours; it is set only by
		/// spawnWhenFearNearSpawnPoint.
		/// </summary>
		private	Vector2		spawnPoint;	// initial spawn position where bump

		//-----------------------
		// States
		//-----------------------
		[SerializeField] private BodyStateList bodyStates;
		[SerializeField] private MoveStateList moveStates;

		/// <summary>
		/// Flat arrays used only to call init on each state; the two lists above hold the states
		/// that are actually switched.
		/// </summary>
		[NonSerialized] private BodyState[] bodyStateArray;
		[NonSerialized] private MoveState[] moveStateArray;

		//-----------------------
		// Initializations
		//-----------------------
		void initBodyStates()
		{
			// A body state left out of this array never has its owner set.
			bodyStateArray = new BodyState[]
			{
				bodyStates.idle,
				bodyStates.hidden,
				bodyStates.bounce,
				bodyStates.destroy,
			};

			foreach (BodyState s in bodyStateArray)
				s.init(this);
		}

		void initMoveStates()
		{
			moveStateArray = new MoveState[]
			{
				moveStates.idle,
				moveStates.proximitySpawn,
				moveStates.reachSpawnPoint,
				moveStates.reachFear,
				moveStates.orbit,
				moveStates.followPattern,
				moveStates.wrapMove,
			};

			foreach (MoveState s in moveStateArray)
				s.init(this);
		}

		//-----------------------
		// Messages
		//-----------------------
		void IEventListener<DestroyEvent>.onEvent(DestroyEvent _data)
		{
			// Destroy overrides any body state; StateDestroy then removes the object after its
			// delay.
			bodyStates.current = bodyStates.destroy;
		}
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			// A bounce is accepted only while the body is idle and the spirit is neither waiting
			// nor moving to a fear. During a pattern it is accepted only after the pattern's short
			// grace period.
			if (bodyStates.current != bodyStates.idle)		 // can't bump multiple goals
				return;
			if (moveStates.current == moveStates.proximitySpawn) // can't bump when waiting to spawnpoint in proximity of fear
				return;
			if (moveStates.current == moveStates.reachFear) // can't bump when going to fear
				return;
			if (bodyStates.current == bodyStates.destroy) // can't bump when destroying
				return;
			if (moveStates.current == moveStates.followPattern && !moveStates.followPattern.allowBounce) // do not allow bounce while sinking and following pattern
				return;

			// The activator answers by setting acceptBounce. It starts false, so a receiver that
			// ignores the query declines the bounce.
			BounceQuery query = new BounceQuery();
			query.acceptBounce = false;
			query.sender = this;

			_data.activator.sendEvent(query);

			if (query.acceptBounce)
			{
				bodyStates.current = bodyStates.bounce;

				BounceEvent evt = new BounceEvent();
				// The impulse points from the bumper toward the activator, pushing the toucher
				// away from the bumper's centre.
				evt.impulseDirection = (_data.activator.transform.position2d() - transform.position2d()).normalized;
				evt.impulseSpeed = bodyStates.bounce.bounceSpeed;

				_data.activator.sendEvent(evt);
			}
		}

		void IEventListener<WrapMoveEvent>.onEvent(WrapMoveEvent _data)
		{
			// The event data must be stored before the switch, because StateWrapMove reads evt on
			// every update.
			moveStates.wrapMove.evt = _data;
			moveStates.current = moveStates.wrapMove;
		}

		//-----------------------
		// Engine methods
		//-----------------------
		protected override void Awake()
		{
			base.dummy_Awake();
			// States are bound to their owner before setFirstState, because onStateEnter uses
			// owner and animParams.
			initMoveStates();
			initBodyStates();

			switch(startState)
			{
				// Any start value other than Hidden begins idle, which plays the idle trigger and
				// the active feedback.
				case StartState.Hidden: bodyStates.setFirstState(bodyStates.hidden); break;
				default: bodyStates.setFirstState(bodyStates.idle); break;
			}

			moveStates.setFirstState(moveStates.idle);
		}

		protected override void Update()
		{
			base.dummy_Update();
			float dt = Time.deltaTime;

			// Move runs first, so body states see this frame's position; each list advances its
			// own timer after its update.
			moveStates.update(dt);
			bodyStates.update(dt);
		}

		//-----------------------
		// Public API
		//-----------------------
		public void spawnWhenFearNearSpawnPoint(SpiritFear _fear, Vector2 _spawnPoint, Vector2 _axis)
		{
			// A repeat request for the running state is dropped, so that state's parameters are
			// not replaced partway through; reachFear, orbit and followPattern use the same guard.
			if (moveStates.current == moveStates.proximitySpawn)
			{
				return;
			}

			spawnPoint = _spawnPoint;
			// Fear and axis are set before the switch because onStateEnter reads them immediately.
			moveStates.proximitySpawn.fear = _fear;
			moveStates.proximitySpawn.axis = _axis;
			moveStates.current = moveStates.proximitySpawn;
		}

		public void reachFear(SpiritFear _fear)
		{
			if (moveStates.current == moveStates.reachFear)
			{
				return;
			}

			moveStates.reachFear.fear = _fear;
			moveStates.current = moveStates.reachFear;
		}

		public bool isReachingFear()
		{
			return moveStates.current == moveStates.reachFear;
		}

		public void orbit(Transform _rotationCenter, bool _appearAnim, Vector2 _appearPos)
		{
			if (moveStates.current == moveStates.orbit)
			{
				return;
			}

			moveStates.orbit.appearAnim = _appearAnim;
			moveStates.orbit.appearPos = _appearPos;
			moveStates.orbit.center = _rotationCenter;
			moveStates.current = moveStates.orbit;
		}

		public void followPattern(SpiritBumperPattern _pattern)
		{
			if (moveStates.current == moveStates.followPattern)
			{
				return;
			}

			moveStates.followPattern.pattern = _pattern;
			moveStates.current = moveStates.followPattern;
		}

		public void destroy()
		{
			bodyStates.current = bodyStates.destroy;
		}

		//-----------------------
		// Callbacks
		//-----------------------
		internal void onAnimatorStateEnter(SpiritBumperAnimatorStateProxy _proxy, AnimatorStateInfo _stateInfo, Int32 _layerIndex)
		{
		}

		internal void onAnimatorStateExit(SpiritBumperAnimatorStateProxy _proxy, AnimatorStateInfo _stateInfo, Int32 _layerIndex)
		{
			// When the animator leaves the bounce state, the body hides unless destruction has
			// already begun.
			switch(_proxy.state)
			{
				case AnimatorState.Bounce:
				  if (bodyStates.current != bodyStates.destroy)
				    bodyStates.current = bodyStates.hidden;
				  break;
			}
		}


		//------------------------------------------------------------------------------
		// AnimParams
		//------------------------------------------------------------------------------
		public enum AnimatorState
		{
			Bounce,
		}

		[Serializable]
		public class AnimParams
		{
			public Animator animator;

			/// <summary>
			/// Hashes are computed once and shared by all instances.
			/// </summary>
			public static readonly int bounceHash = Animator.StringToHash("bounce");
			public static readonly int idleHash = Animator.StringToHash("idle");
			public static readonly int hideInstantHash = Animator.StringToHash("hide instant");
			public static readonly int appearHash = Animator.StringToHash("appear");

			internal void triggerBounce()
			{
				animator.SetTrigger(bounceHash);
			}

			internal void triggerIdle()
			{
				animator.SetTrigger(idleHash);
			}

			internal void triggerHide()
			{
				animator.SetTrigger(hideInstantHash);
			}

			internal void triggerAppear()
			{
				animator.SetTrigger(appearHash);
			}
		}

		public enum StartState
		{
			Idle,
			Hidden,
		}

		//------------------------------------------------------------------------------
		// State class
		//------------------------------------------------------------------------------
		[Serializable]
		protected abstract class State
		{
			/// <summary>
			/// Seconds since the owning list last changed state, read from that list's timer.
			/// </summary>
			protected abstract float timeInState { get; }

			protected SpiritBumper owner { get; private set; }

			protected BodyStateList bodyStates { get { return this.owner.bodyStates; } }
			protected MoveStateList moveStates { get { return this.owner.moveStates; } }

			public virtual void onStateEnter() {}
			public virtual void onStateExit() {}
			public virtual void onStateUpdate(float _dt) {}

			protected Animator animator { get { return this.owner.animParams.animator; } }
			protected AnimParams animParams { get { return owner.animParams; } }

			/// <summary>
			/// Must run before any state callback, since every accessor goes through owner.
			/// </summary>
			public void init(SpiritBumper _owner)
			{
				this.owner = _owner;
			}
		}

		//------------------------------------------------------------------------------
		// Body State
		//------------------------------------------------------------------------------
		[Serializable] protected abstract class BodyState : State { protected override float timeInState { get { return owner.bodyStates.currentStateTimer; } } }

		//------------------------------------------------------------------------------
		// BodyStateList
		//------------------------------------------------------------------------------
		[Serializable]
		protected class BodyStateList
		{
			public StateIdleBody    idle;
			public StateHidden      hidden;
			public StateBounce      bounce;
			public StateDestroy     destroy;

			private BodyState m_previous;
			[NotNull] private BodyState m_current;

			public float currentStateTimer { get; private set; }

			/// <summary>
			/// Switching calls onStateExit on the old state, zeroes the timer, remembers the
			/// previous state, then calls onStateEnter on the new one; assigning the current state
			/// again does nothing.
			/// </summary>
			[NotNull]
			public BodyState current
			{
				get { return m_current; }
				set
				{
					DebugExt.AssertException(value != null, "don't set currentState to null!");
					if (m_current == value)
						return;

					m_current.onStateExit();
					currentStateTimer = 0.0f;
					m_previous = m_current;
					m_current = value;
					m_current.onStateEnter();
				}
			}

			public BodyState previous { get { return m_previous; } }

			/// <summary>
			/// The timer advances after onStateUpdate. When a state switches from inside its own
			/// update, the new state therefore starts with that frame's dt already counted.
			/// </summary>
			internal void update(float _dt)
			{
				current.onStateUpdate(_dt);
				currentStateTimer += _dt;
			}

			/// <summary>
			/// Sets the initial state with no exit call and no timer reset; Awake uses it before
			/// any switch.
			/// </summary>
			public void setFirstState([NotNull] BodyState _state)
			{
				m_current = _state;
				m_current.onStateEnter();
			}
		}

		//------------------------------------------------------------------------------
		// StateHidden
		//------------------------------------------------------------------------------
		[Serializable]  
		protected class StateHidden : BodyState
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				// Hides instantly and stops the active feedback that the idle body started.
				animParams.triggerHide();
				owner.feedbackPlayer.stop(Feedback.bank.spiritBumper.active, false);
			}
		}

		//------------------------------------------------------------------------------
		// StateBounce
		//------------------------------------------------------------------------------
		[Serializable]
		protected class StateBounce : BodyState
		{
			[Tooltip("the speed that will be given to the thing that touch the bumper")]
			public  float				bounceSpeed			= 20.0f;

			public override void onStateEnter()
			{
				base.onStateEnter();	
				animParams.triggerBounce();
				owner.feedbackPlayer.play(Feedback.bank.spiritBumper.bump);
			}
		}

		//------------------------------------------------------------------------------
		// StateDestroy
		//------------------------------------------------------------------------------
		[Serializable]
		protected class StateDestroy : BodyState
		{
			public  float   delayDestroy = 2.0f;
			/// <summary>
			/// Keeps the destroy call to a single time while the object is still alive.
			/// </summary>
			private bool    done;

			public override void onStateEnter()
			{
				base.onStateEnter();
				done = false;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				
				if (!done && timeInState > delayDestroy)
				{
					done = true;
					// A property cannot be passed by ref, so the GameObject reference is copied to
					// a local first.
					var goCopy = owner.gameObject;
					destroy(ref goCopy);
				}
			}
		}

		//------------------------------------------------------------------------------
		// StateIdle
		//------------------------------------------------------------------------------
		[Serializable]
		protected class StateIdleBody : BodyState
		{
			/// <summary>
			/// One-shot flag set by StateOrbit: the next entry plays the appear animation instead
			/// of idle, then clears the flag.
			/// </summary>
			public bool appearAnim
			{
				get;
				set;
			}

			public override void onStateEnter()
			{
				base.onStateEnter();
				// Idle anim
				if (appearAnim)
				{
					appearAnim = false;
					animParams.triggerAppear();
				}
				else
				{
					animParams.triggerIdle();
				}

				// feedback
				owner.feedbackPlayer.play(Feedback.bank.spiritBumper.active);
			}

			public override void onStateExit()
			{
				base.onStateExit();
				// Stops the active feedback, so it plays only while the body is idle.
				owner.feedbackPlayer.stop(Feedback.bank.spiritBumper.active, false);
			}
		}

		//------------------------------------------------------------------------------
		// MoveState
		//------------------------------------------------------------------------------
		[Serializable] protected abstract class MoveState : State { protected override float timeInState { get { return owner.moveStates.currentStateTimer; } } }

		//------------------------------------------------------------------------------
		// MoveStateList
		//------------------------------------------------------------------------------
		[Serializable] protected class MoveStateList
		{
			public StateIdleMove idle;
			public StateProximitySpawn proximitySpawn;
			public StateReachSpawnPoint reachSpawnPoint;
			public StateReachFear reachFear;
			public StateOrbit orbit;
			public StateFollowPattern followPattern;
			public StateWrapMove wrapMove;

			private MoveState m_previous;
			[NotNull] private MoveState m_current;

			public float currentStateTimer { get; private set; }

			[NotNull]
			public MoveState current
			{
				get { return m_current; }
				set
				{
					DebugExt.AssertException(value != null, "don't set currentState to null!");
					if (m_current == value)
						return;

					m_current.onStateExit();
					currentStateTimer = 0.0f;
					m_previous = m_current;
					m_current = value;
					m_current.onStateEnter();
				}
			}

			public MoveState previous { get { return m_previous; } }

			internal void update(float _dt)
			{
				current.onStateUpdate(_dt);
				currentStateTimer += _dt;
			}

			public void setFirstState([NotNull] MoveState _state)
			{
				m_current = _state;
				m_current.onStateEnter();
			}
		}

		//------------------------------------------------------------------------------
		// StateIdleMove
		//------------------------------------------------------------------------------
		[Serializable]  
		protected class StateIdleMove : MoveState
		{
			/// <summary>
			/// Offset from the idle point
			/// </summary>
			public			FloatRange	moveRange				= new FloatRange(0.1f, 0.2f);

			/// <summary>
			/// Perlin seed random range
			/// </summary>
			public			FloatRange	perlinSeedRange			= new FloatRange(0.0f, 1000.0f);

            /// <summary>
            /// Perlin seed progress speed random range
            /// </summary>
			public 			FloatRange	speedRange				= new FloatRange(0.4f, 0.8f);

            /// <summary>
            /// Per-axis noise positions, advanced by speed on every update so the offset drifts
            /// smoothly.
            /// </summary>
            private 		Vector2     seed;
            private 		Vector2     offset;
            private 		Vector2     maxOffset;
            private 		Vector2     speed;
			private 		Vector2		posInit;

			public override void onStateEnter()
			{
				base.onStateEnter();
				// The wander is centred on the position at entry, so each return to idle
				// re-anchors it there.
				posInit = owner.transform.position2d();
				seed.x = perlinSeedRange.lerp(UnityEngine.Random.value);
				seed.y = perlinSeedRange.lerp(UnityEngine.Random.value);
				maxOffset.x = moveRange.lerp(UnityEngine.Random.value);
				maxOffset.y = moveRange.lerp(UnityEngine.Random.value);
				float speedScalar = speedRange.lerp(UnityEngine.Random.value);
				// One scalar is used for both axes, so x and y drift at the same rate.
				speed = new Vector2(speedScalar, speedScalar);
			}

            public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				// Offset is the noise at the current seed times a per-axis amplitude drawn from
				// moveRange.
				this.offset.x = Perlin.SimplexNoise.Generate(seed.x) * maxOffset.x;
				this.offset.y = Perlin.SimplexNoise.Generate(seed.y) * maxOffset.y;
				seed += _dt * speed;
				// Position is set absolutely from posInit, so any other movement is overwritten
				// while this state runs.
				owner.transform.position2d(posInit + offset);
			}
		}

		//------------------------------------------------------------------------------
		// StateProximitySpawn
		//------------------------------------------------------------------------------
		[Serializable]
		protected class StateProximitySpawn : MoveState
		{ 
			public SpiritFear fear			{ get; set; }
			public Vector2    axis			{ get; set; }
			/// <summary>
			/// The side of the axis the fear was on at entry, taken as the sign of axis · (fear −
			/// bumper).
			/// </summary>
			private float	  axisDotSign;

			public override void onStateEnter()
			{
				base.onStateEnter();
				// The spirit stays hidden until the fear crosses past it.
				animParams.triggerHide();
				Vector2 toFear = fear.transform.position2d() - owner.transform.position2d();
				// Mathf.Sign returns 1 for 0, so a fear exactly on the line counts as being on the
				// positive side.
				axisDotSign = Mathf.Sign(axis.dot(toFear));
			}

			public override void onStateExit()
			{
				base.onStateExit();
				this.fear = null;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				Vector2 toFear = fear.transform.position2d() - owner.transform.position2d();
				float currentAxisDotSign = Mathf.Sign(axis.dot(toFear));
					
				// A sign change means the fear crossed the line through the bumper that is
				// perpendicular to axis. For example, with axis (1,0) and the fear starting 2
				// units to the left, the sign is −1; once the fear is to the right, the product is
				// negative and the spirit appears.
				if (currentAxisDotSign * axisDotSign < 0.0f)
				{
					// Travel starts from the fear's position, so the spirit seems to come out of
					// the fear and head to the spawn point.
					moveStates.reachSpawnPoint.from = fear.transform.position2d();
					moveStates.reachSpawnPoint.target = owner.spawnPoint;
					moveStates.reachSpawnPoint.makeAppear = true;
					moveStates.current = moveStates.reachSpawnPoint;
				}
			}
		}

		//------------------------------------------------------------------------------
		// StateReachSpawnPoint
		//------------------------------------------------------------------------------
		[Serializable] 
		protected class StateReachSpawnPoint : MoveState
		{
			public	float		speed = 10.0f;
			public	bool		makeAppear	{ get; set; }
			public	Vector2		from		{ get; set; }
			public	Vector2		target		{ get; set; }

			private float		duration;

			public override void onStateEnter()
			{
				base.onStateEnter();

				// Appearing switches the body to idle here; the flag is cleared so later entries
				// do not repeat it.
				if (makeAppear)
				{
					bodyStates.current = bodyStates.idle;
					makeAppear = false;
				}

				float distance = Vector2.Distance(target, from);
				// Travel time is distance over speed, with a 0.1 s floor; for example, 15 units at
				// speed 10 take 1.5 s.
				duration = Mathf.Max(distance / speed, 0.1f);
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				float ratio = Mathf.Clamp01(timeInState / duration);
				// Progress is clamped and eased. Reaching the duration hands over to idle move,
				// which re-anchors its wander at the target.
				owner.transform.position2d(Vector2.Lerp(from, target, ratio.smooth()));

				if (timeInState > duration)
				{
					moveStates.current = moveStates.idle;
				}
			}
		}
		
		//------------------------------------------------------------------------------
		// StateReachFear
		//------------------------------------------------------------------------------
		[Serializable] 
		protected class StateReachFear : MoveState
		{
			public SpiritFear fear			{ get; set; }
			public float	  speed = 20.0f;

			private  float	  duration;
			private  Vector2  from;

			public override void onStateEnter()
			{
				base.onStateEnter();
				// Duration is fixed from the distance at entry, while the end point follows the
				// fear, so a moving fear changes the apparent speed.
				from = owner.transform.position2d();
				float distance = Vector2.Distance(from, fear.transform.position2d());
				// For example, 10 units at speed 20 take 0.5 s; 1 unit would take 0.05 s and is
				// raised to 0.1 s.
				duration = Mathf.Max(distance / speed, 0.1f);
			}

			/// <summary>
			/// Leaving this move, whether on arrival or by interruption, hides the body unless it
			/// is being destroyed.
			/// </summary>
			public override void onStateExit()
			{
				base.onStateExit();
				this.fear = null;
				if (bodyStates.current != bodyStates.destroy)
					bodyStates.current = bodyStates.hidden;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				float ratio = Mathf.Clamp01(timeInState / duration);
				owner.transform.position2d(Vector2.Lerp(from, fear.transform.position2d(), ratio.smooth()));

				if (timeInState > duration)
				{
					moveStates.current = moveStates.idle;
				}
			}
		}

		//------------------------------------------------------------------------------
		// StateFollowPattern
		//------------------------------------------------------------------------------
		[Serializable]
		protected class StateFollowPattern : MoveState
		{
			public SpiritBumperPattern	pattern				{ get; set; }   
			/// <summary>
			/// Bouncing is refused for the first 0.2 s of a pattern.
			/// </summary>
			public bool allowBounce
			{
				get { return timeInState > 0.2f; }
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				Vector2 pos = owner.transform.position2d();
				// Straight-line motion; it continues until another move state replaces this one.
				pos += pattern.dir * pattern.speed * _dt;
				owner.transform.position2d(pos);
			}

			public override void onStateExit()
			{
				base.onStateExit();	
				pattern = null;
			}
		}

		//------------------------------------------------------------------------------
		// StateWrapMove
		//------------------------------------------------------------------------------
		[Serializable]
		protected class StateWrapMove : MoveState
		{
			/// <summary>
			/// Ranges drawn on each entry for the vertical sine motion: frequency, height and
			/// starting phase.
			/// </summary>
			public FloatRange   moveYSpeedRange = new FloatRange(0.1f, 0.2f);
			public FloatRange   moveYAmplitudeRange = new FloatRange(0.2f, 0.5f);
			public FloatRange   moveYSeedRange = new FloatRange(0.0f, 1000.0f);
			public WrapMoveEvent evt { get; set; }

			private float moveYSpeed;
			private float moveYAmplitude;
			private float moveYSeed;
			/// <summary>
			/// Vertical centre of the sine; only x carries over from one frame to the next.
			/// </summary>
			private Vector2 initPos;

			public override void onStateEnter()
			{
				base.onStateEnter();
				moveYSpeed		= moveYSpeedRange.lerp(UnityEngine.Random.value);
				moveYAmplitude	= moveYAmplitudeRange.lerp(UnityEngine.Random.value);
				moveYSeed		= moveYSeedRange.lerp(UnityEngine.Random.value);
				initPos = owner.transform.position2d();
			}

			public override void onStateExit()
			{		 
				base.onStateExit();
				this.evt = null;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				Vector2 pos = owner.transform.position2d();
				var     old = pos;
				// Horizontal advance from the event; the y from this step is replaced just below.
				pos += evt.dir * evt.speed * _dt;
				// perlin
				pos.y = initPos.y + Mathf.Sin(moveYSeed) * moveYAmplitude;
				// The phase advances by moveYSpeed radians per second.
				moveYSeed += _dt * moveYSpeed;
				// wrap
				pos = evt.rect.wrap(pos);
				// A wrap is detected as x moving backwards, which matches motion toward positive
				// x.
				bool wrapped = pos.x < old.x;
				if (wrapped)
				{
					// Stopping before the jump and playing again after it restarts the feedback at
					// the new position.
					owner.feedbackPlayer.stop(Feedback.bank.spiritBumper.active, false);
				}

				owner.transform.position2d(pos);
				if (wrapped)
				{
					owner.feedbackPlayer.play(Feedback.bank.spiritBumper.active);
					// Each wrap returns the body to idle, for example after a bounce hid it,
					// unless it is being destroyed.
					if (bodyStates.current != bodyStates.destroy)
						bodyStates.current = bodyStates.idle;
				}
			}
		}

		//------------------------------------------------------------------------------
		// StateOrbit
		//-----------------------------------------------------------------------------------
		[Serializable] 
		protected class StateOrbit : MoveState
		{
			public float		orbitSpeed = 20.0f;

			public Transform	center		{ get; set; }
			
			public bool appearAnim
			{
				get;
				set;
			}

			public Vector2 appearPos
			{
				get;
				set;
			}
			
			private Vector2		orbitTarget;
			private Angle		angle;

			public override void onStateEnter()
			{
				base.onStateEnter();
				// This value is overwritten on every update, where spawnPoint is rotated around
				// center.
				orbitTarget = owner.spawnPoint;

				if (appearAnim)
				{
					owner.transform.position2d(appearPos);
					// Only a body that is not already idle is switched; setting idle again would
					// not re-enter it, and the flag would stay set.
					if (bodyStates.current != bodyStates.idle)
					{
						bodyStates.idle.appearAnim = true;
						bodyStates.current = bodyStates.idle;
					}
				}
			}

			public override void onStateExit()
			{
				base.onStateExit();
				center = null;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				// The angle grows at orbitSpeed degrees per second.
				angle.deg += orbitSpeed * _dt;
				// The target is spawnPoint rotated around the center's live position by the
				// accumulated angle.
				orbitTarget = owner.spawnPoint.rotateAround(center.transform.position2d(), angle);
				Vector2 pos = owner.transform.position2d();
				Vector2 delta = orbitTarget - pos;
				// Eases toward the target by a dt-scaled fraction of the gap; at 60 fps that is
				// about 5% per frame.
				pos += delta * Mathf.Clamp01(_dt * 3.0f);
				owner.transform.position2d(pos);
			}
		}
	}
}
