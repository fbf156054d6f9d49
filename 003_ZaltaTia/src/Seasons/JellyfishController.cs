/*
 * Drives a jellyfish through a set of behaviour states held in a StateList. The current state gets
 * each frame's update and most incoming events. Awake sets up the 2D transform, the animator
 * wrapper and every state object. Start then picks the first state from the saved archive or from
 * two quest checks. Update runs the current state, derives the velocity from how far the transform
 * moved that frame, and feeds it to the animator speed, the tilt and the torsion. Events for yaps,
 * crystal triggers, attraction, bouncing, path teleports and season activations are filtered here
 * and forwarded to the right state, while key states save a PersistentState and position so a
 * reload can resume.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Boomlagoon.Json;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using UnityEngine;
using Random = UnityEngine.Random;
using System;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine.UI;
using Swing.Farseer;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Abstract base for the jellyfish types; the Type field below picks how it reacts to seasons.
    /// It listens for many event kinds, and most handlers only forward to the current state or to
    /// one specific state.
    /// </summary>
    public abstract class JellyfishController : BaseMonoBehaviour<JellyfishController>, IEventListener<FullscreenYapStim>, IAttractable, IEventListener<TriggerData>, IEventListener<FollowPlayerEvent>, IEventListener<BounceEvent>, IEventListener<AttractionQuery>, IEventListener<AttractionEvent>, IEventListener<AttractionEndEvent>, IEventListener<TeleportOnPathEvent>, IActivableGpe, IArchiveClient
    {
        BaseArchive IArchiveClient.archive
        {
            get
            {
                return archive;
            }
        }

        const float torsionCursorMin = 0.071428575f; // tweak value so that torsion start at deployed frame
        const float torsionCursorMax = 1;
        
        /// <summary>
        /// Saved snapshot: the behaviour phase to resume in and the world position at the moment
        /// writeArchive was last called.
        /// </summary>
        public struct ArchiveData
        {
            public PersistentState persistentState;
            public Vector2 position;
            
            /// <summary>
            /// Serialises as a JSON object tagged with a "__type" marker; the enum is stored
            /// through an Enum cast, and fromJson reads it back as an int.
            /// </summary>
            public JsonObject toJson()
            {
                return new JsonObject {
                    { "__type", "JellyfishController_ArchiveData" },
                    { "persistentState", (Enum)persistentState },
                    { "position", position },
                };
            }
            
            /// <summary>
            /// Only fields present in the JSON are read; a missing key leaves that field at its
            /// current value, which is the default for a freshly created struct.
            /// </summary>
            public void fromJson(JsonObject _json)
            {
                JsonValue value;
                if (_json.TryGetValue("persistentState", out value))
                    persistentState = (PersistentState)(int)value;
                
                if (_json.TryGetValue("position", out value))
                    position = value;
            }
            
            /// <summary>
            /// These two implicit conversions let ArchiveData be stored in and read from JsonValue
            /// directly, going through toJson and fromJson.
            /// </summary>
            public static implicit operator JsonValue(ArchiveData value)
            {
                return new JsonValue(value.toJson());
            }
        
            /// <summary>
            /// Expects the JsonValue to hold an object, because value.Object is passed straight to
            /// fromJson.
            /// </summary>
            public static implicit operator ArchiveData(JsonValue value)
            {
                var obj = new ArchiveData();
                obj.fromJson(value.Object);
                return obj;
            }
        }

        private class Archive : PersistentArchive<ArchiveData>
        {
        }

        /// <summary>
        /// Quest evaluators checked only when no archive exists: a strict match on skipConsumed
        /// starts the jellyfish consumed, and otherwise a strict match on skipInsideStone starts it
        /// inside its stone.
        /// </summary>
        public QuestProgressEvaluator skipConsumed;
        public QuestProgressEvaluator skipInsideStone;

        [Tooltip("Soundscape(s) using that specific controller to trigger when a jellyfish yap at the player")]
        public FeedbackController soundscapeControllerOnYap;

        /// <summary>
        /// Selects the season reaction in reactToSeason and shouldReact: FlowerActivator freezes in
        /// winter, and VegetationSpawner heads to the ground in winter.
        /// </summary>
        public enum Type
        {
            FlowerActivator,
            VegetationSpawner,
        }

        public StickOnShape stick;
        public Trigger followTrigger;
        public FeedbackPlayer feedbackPlayer;
        public JellyfishFeedbackBank bank;

        public Type type;

        /// <summary>
        /// Base of every behaviour state; each one is serialized inside StateList so its tunables
        /// appear in the inspector, and it is bound to its owner by init before any other call.
        /// </summary>
        [Serializable]
        protected abstract class State
        {
            public virtual void init(JellyfishController _owner)
            {
                owner = _owner;
            }

            /// <summary>
            /// Set once by init during the owner's Awake, so the helper properties below only work
            /// after initStates has run.
            /// </summary>
            protected JellyfishController owner { get; private set; }

            /// <summary>
            /// Default reaction to another jellyfish's yap: stay silent while inside any crystal
            /// trigger, otherwise play the yap feedback and, if one is assigned, trigger the
            /// soundscape controller.
            /// </summary>
            public virtual void onEvent(FullscreenYapStim _stim)
            {
                if (owner.isActivatingCrystal)
                    return;

                owner.feedbackPlayer.play(owner.bank.yap);
                if (owner.soundscapeControllerOnYap)
                {
                    Manager.audio.triggerSoundscapeWithController(owner.soundscapeControllerOnYap);
                }
            }

            public virtual void onEvent(BounceEvent _data)
            {
                // default nothing
            }

            public virtual void onStateEnter()
            {
            }

            public virtual void onStateExit()
            {
            }

            public virtual void onStateUpdate(float _dt)
            {
            }

            public virtual void onStateDestroy()
            {
            }
            
            public string name
            {
                get
                {
                    return GetType().Name.removeStart("State");
                }
            }

            protected GameObject gameObject
            {
                get
                {
                    return owner.gameObject;
                }
            }   
            
            protected PlayerController.Transform2D transform2D
            {
                get
                {
                    return owner.transform2D;
                }
            }
            
            protected Transform transform3D
            {
                get
                {
                    return owner.transform;
                }
            }

            protected StateList states
            {
                get { return owner.states; }
            }

            protected StickOnShape stick
            {
                get { return owner.stick; }
            }

            /// <summary>
            /// Returning false tells updateRotation to use the velocity-based tilt; states that
            /// move along paths return true with the path's angle and their own rotation speed.
            /// </summary>
            public virtual bool overrideTargetRotation(out Angle _targetRotation, out float _rotationSpeed, float _dt)
            {
                _targetRotation = Angle.zero;
                _rotationSpeed = 0;
                return false;
            }

            /// <summary>
            /// Returning false makes updateAnimator use the measured speed; path states return true
            /// to drive the animation at their path speed instead.
            /// </summary>
            public virtual bool overrideAnimSpeed(out float _speed)
            {
                _speed = 0;
                return false;
            }
        }

        /// <summary>
        /// Holds one instance of every state plus the current and previous state; changes go
        /// through the current setter, so each change runs the exit and enter hooks in that order.
        /// </summary>
        [Serializable]
        protected class StateList
        {
            [SerializeField] public StateIdle idle;
            [SerializeField] public StateFollow follow;
            [SerializeField] public StateFrozen frozen;
            [SerializeField] public StateAttracted attracted;
            [SerializeField] public StateAttachedToPath attachedToPath;
            [SerializeField] public StateHeadGround headGround;
            [SerializeField] public StateGrounded grounded;
            [SerializeField] public StateLanded landed;
            [SerializeField] public StateEnterStone enterStone;
            [SerializeField] public StateInsideStone insideStone;
            [SerializeField] public StateExitStone exitStone;
            [SerializeField] public StateConsumed consumed;

            /// <summary>
            /// Before setFirstState runs, this is still null, which is why the setter and
            /// onStatesDestroy below check it.
            /// </summary>
            [NotNull]
            private State m_current; // can NEVER be null

            [NotNull]
            public State current
            {
                get
                {
                    return m_current;
                }
                // Assigning the state that is already current does nothing, so its onStateEnter is
                // not re-run and its per-entry data is not reset.
                set
                {
                    DebugExt.AssertException(value != null, "don't set currentState to null!");
                    
                    if (m_current == value)
                        return;
                    
                    // On the first real transition, when m_current is still null, previous becomes
                    // the new state itself rather than null.
                    previous = m_current ?? value;
                    if (m_current != null)
                        m_current.onStateExit();
                    m_current = value;
                    m_current.onStateEnter();
                }
            }

            public State previous { get; private set; }
            
            /// <summary>
            /// Enters the initial state without calling any exit hook and without setting previous;
            /// trySelectFirstState's guard means it runs at most once per controller.
            /// </summary>
            public void setFirstState([NotNull] State _state)
            {
                m_current = _state;
                m_current.onStateEnter();
            }

            /// <summary>
            /// Only the current state is told about destruction, for example so a following state
            /// can release its shared counter.
            /// </summary>
            public void onStatesDestroy()
            {
                if (m_current == null)
                    return;
                m_current.onStateDestroy();
            }
        }

        [SerializeField]
        private StateList states;
        
        /// <summary>
        /// Filled by initStates with every state in StateList, so each one gets init(this) before
        /// first use.
        /// </summary>
        [NonSerialized]
        private State[] stateArray;
        
        private enum LifeCycleState
        {
            Uninitialized,
            Initialized
        }

        /// <summary>
        /// Guards init so the setup in tryInit runs only once.
        /// </summary>
        private LifeCycleState lifeCycleState;
        /// <summary>
        /// Guards trySelectFirstState, which both Start and onStoneRelease can call, whichever
        /// comes first.
        /// </summary>
        private bool selectFirstStateDone;

        public PlayerController.Transform2D transform2D = new PlayerController.Transform2D();

        /// <summary>
        /// Position recorded at the start of Update, before the state moves the jellyfish, so
        /// computeActualVelocity measures only that frame's motion.
        /// </summary>
        private Vector2 prevPos;

        private readonly Vector2 worldGravity = new Vector2(0, -10);
        private float gravityMultiplier = 1;

        private Vector2 gravity
        {
            get { return worldGravity * gravityMultiplier; }
        }

        /// <summary>
        /// Derived each frame from the position change rather than from a physics body; it drives
        /// the animator speed and the tilt direction.
        /// </summary>
        private Vector2 actualVelocity;
        private float actualSpeed;
        
        public enum PersistentState
        {
            Undefined,
            InsideStone,
            AfterExitStone,
            AfterFollowPlayer,
            Consumed
        }
        
        private readonly Archive archive = new Archive();
        
        /// <summary>
        /// Records the phase together with the current position; states call this as they enter key
        /// phases, and StateFollow calls it every frame.
        /// </summary>
        private void writeArchive(PersistentState _persistentState)
        {
            archive.persistent.persistentState = _persistentState;
            archive.persistent.position = transform.position2d();
        }
        
        /// <summary>
        /// Initialisation happens in Awake so states exist before Start, or before any other object
        /// calls onStoneRelease or goInsideStone.
        /// </summary>
        protected override void Awake()
        {
            base.dummy_Awake();
            tryInit();
        }

        protected override void Start()
        {
            base.dummy_Start();
            trySelectFirstState();
        }
        
	    protected override void OnDestroy()
	    {
	        base.dummy_OnDestroy();
            // Lets the current state undo shared bookkeeping, such as StateFollow's static follow
            // counter.
            states.onStatesDestroy();
	    }

	    private void tryInit()
        {
            if (lifeCycleState != LifeCycleState.Uninitialized)
                return;
            lifeCycleState = LifeCycleState.Initialized;
            init();
        }

        /// <summary>
        /// Order matters: transform2D must wrap the transform before the states use it, and the
        /// animator wrapper must exist before the first updateAnimator call.
        /// </summary>
        private void init()
        {
            transform2D.init(transform);
            initAnimator();
	        initStates();
        }

        private void initStates()
        {
            stateArray = new State[] {
                states.idle,
                states.follow,
		        states.frozen,
                states.attracted,
                states.attachedToPath,
                states.headGround,
                states.grounded,
                states.landed,
                states.enterStone,
                states.insideStone,
                states.exitStone,
                states.consumed
            };

            // Every state must be non-null in the serialized StateList, because init is called on
            // each one without a check.
            foreach (var state in stateArray)
                state.init(this);
        }

        /// <summary>
        /// Chooses the starting state once, in priority order: the saved archive, then the
        /// skipConsumed quest check, then the skipInsideStone check, and otherwise Undefined, which
        /// falls to idle.
        /// </summary>
        private void trySelectFirstState()
        {
	        if (selectFirstStateDone)
                return;
            selectFirstStateDone = true;
	        
	        PersistentState persistentState = PersistentState.Undefined;
            if (archive.hasPersistent)
                persistentState = archive.persistent.persistentState;
            else if (skipConsumed.matchesCurrentSaveStrict)
                persistentState = PersistentState.Consumed;
            else if (skipInsideStone.matchesCurrentSaveStrict)
                persistentState = PersistentState.InsideStone;
            
            switch (persistentState)
            {
                case PersistentState.InsideStone:
                    states.setFirstState(states.insideStone);
                    break;
                case PersistentState.Consumed:
                    states.setFirstState(states.consumed);
                    break;
                case PersistentState.AfterExitStone:
                    states.setFirstState(states.idle);
                    break;
                // A jellyfish that was following when saved restarts idle, placed 4 units above
                // its stone when a stone is linked; teleport also restarts its trail.
                case PersistentState.AfterFollowPlayer:
                    states.setFirstState(states.idle);
                    if (jellyfishStone)
                        teleport(jellyfishStone.transform.position2d() + Vector2.up * 4);
                    break;
                default:
                    states.setFirstState(states.idle);
                    break;
            }
        }

        /// <summary>
        /// FlowerActivator switches to frozen in winter and back to idle when frozen outside
        /// winter. VegetationSpawner starts heading to the ground in winter unless it is already
        /// grounded; leaving winter is handled by StateHeadGround itself, not here.
        /// </summary>
        private void reactToSeason(Season _season)
        {
            bool isWinter = _season == Season.Winter;
            switch(type)
            {
	            case Type.FlowerActivator:
	            {
	                // The two checks run in sequence, so in winter only the first can fire and
	                // outside winter only the second.
	                if (states.frozen != states.current && isWinter)
	                    states.current = states.frozen;

                    if (states.frozen == states.current && !isWinter)
	                    states.current = states.idle;	                
	                break;
	            }
                case Type.VegetationSpawner:
                {
	                if (states.grounded != states.current)
                    {
                        if (isWinter)
                            states.current = states.headGround;
                    }
	                break;
                }
            }
        }
        
	    /// <summary>
	    /// Reports whether reactToSeason would change anything: in winter, only if idle or
	    /// following; outside winter, only if frozen (FlowerActivator) or grounded
	    /// (VegetationSpawner). An unknown type gives false.
	    /// </summary>
	    private bool shouldReact(Season _season)
        {
            switch(type)
            {
	            case Type.FlowerActivator:
	                return _season == Season.Winter && (states.idle == states.current || states.follow == states.current) || 
                           _season != Season.Winter && states.frozen == states.current; 
                case Type.VegetationSpawner:
                    return _season == Season.Winter && (states.idle == states.current || states.follow == states.current) || 
                    _season != Season.Winter && states.grounded == states.current; 
            }
            return false;
        }

        /// <summary>
        /// While game time is frozen the whole frame is skipped, including prevPos, so no motion is
        /// measured across the pause.
        /// </summary>
        protected override void Update()
        {
            base.dummy_Update();

            if (Manager.main.isTimeFrozen)
                return;

            prevPos = transform.position;
            
            float dt = Time.deltaTime;
            // The state moves the jellyfish first; velocity, animator and rotation then react to
            // that movement within the same frame.
            states.current.onStateUpdate(dt);
            
            updateActualVelocity(dt);
            updateAnimator(dt);
            updateRotation(dt);
        }

        
        private void updateActualVelocity(float _dt)
        {
            actualVelocity = computeActualVelocity(_dt);
            actualSpeed = actualVelocity.magnitude;
        }

        /// <summary>
        /// Finite difference of positions: moving 0.1 units in a 0.02 s frame gives a speed of 5.
        /// It relies on deltaTime being non-zero.
        /// </summary>
        private Vector2 computeActualVelocity(float _dt)
        {
            Vector2 pos = transform.position;
            Vector2 delta = pos - prevPos;
            return delta / _dt;
        }

        /// <summary>
        /// Reacts to the destination season as soon as a transition begins, not when it ends.
        /// </summary>
        private void onSeasonTransitionStart(Season _from, Season _to)
        {
            reactToSeason(_to);
        }
        
        /// <summary>
        /// The follow trigger is optional; when none is assigned, calls are ignored.
        /// </summary>
        private void enableFollowTrigger(bool _enable)
        {
            if (!followTrigger)
                return;
            followTrigger.enabled = _enable;
        }
        
        //-----------------------------------------
        // ANIMATION
        
        public Animator animator;
        /// <summary>
        /// Wrapper built by initAnimator so states and updateAnimator set parameters by name
        /// instead of hash.
        /// </summary>
        public AnimatorParameters parameters;
        
        /// <summary>
        /// Animator state names hashed once; only torsion is played directly in the shown code,
        /// through updateRotation.
        /// </summary>
        private static class AnimStates
        {
            public static readonly int runIn = Animator.StringToHash("run 2 - in");
            public static readonly int runLoop = Animator.StringToHash("run 2 - loop");
            public static readonly int runOut = Animator.StringToHash("run 2 - out");
            public static readonly int retract = Animator.StringToHash("retract");
            public static readonly int deploy = Animator.StringToHash("deploy");
            public static readonly int idle = Animator.StringToHash("idle");
            public static readonly int turnLeft = Animator.StringToHash("run 2 - out");
            public static readonly int turnRight = Animator.StringToHash("run 2 - in");
            public static readonly int turnLeftPose = Animator.StringToHash("run 2 - turn left pose");
            public static readonly int turnRightPose = Animator.StringToHash("run 2 - turn right pose");
            
            public static readonly int torsion = Animator.StringToHash("torsion");
        }

        /// <summary>
        /// Typed wrapper over the animator's parameter hashes; each property reads or writes the
        /// matching Animator parameter.
        /// </summary>
        [Serializable]
        public class AnimatorParameters
		{
			public static class Bools
			{
				public static readonly int retract = Animator.StringToHash("retract");
                public static readonly int deploy = Animator.StringToHash("deploy");
				public static readonly int inflate = Animator.StringToHash("inflate"); 
			}
			
			public static class Floats
            {
				public static readonly int speed = Animator.StringToHash("speed");
            }
			
			public static class Triggers
            {
				public static readonly int bounce = Animator.StringToHash("bounce");
            }
			
			public Animator animator;
            
            public bool deploy
            {
                get { return animator.GetBool(Bools.deploy); }
                set { animator.SetBool(Bools.deploy, value); }
            }
            public bool retract
            {
                get { return animator.GetBool(Bools.retract); }
                set { animator.SetBool(Bools.retract, value); }
            }
            public float speed
            {
                get { return animator.GetFloat(Floats.speed); }
                set { animator.SetFloat(Floats.speed, value); }
            }
            public bool inflate
            {
	            get { return animator.GetBool(Bools.inflate); }
	            set { animator.SetBool(Bools.inflate, value); }
	        }
            /// <summary>
            /// Write-only: assigning any value fires the bounce trigger, so true and false have the
            /// same effect.
            /// </summary>
            public bool bounce
            {
                set { animator.SetTrigger(Triggers.bounce); }
            }
		}

        public static class AnimLayers
        {
            public static readonly int rotation = 1;
            public static readonly int torsion = 1;
        }
        
        private void initAnimator()
        {
            parameters = new AnimatorParameters
                {
                    animator = animator
                };
            parameters.animator = animator;
        }
        
        /// <summary>
        /// Speed comes from the state's override when it has one, and otherwise from the measured
        /// actualSpeed. The deploy and retract flags are always set as opposites based on whether
        /// the frozen state is current.
        /// </summary>
        private void updateAnimator(float _dt)
        {
            float animSpeedOverride;
            if (states.current.overrideAnimSpeed(out animSpeedOverride))
                parameters.speed = animSpeedOverride;
            else
                parameters.speed = actualSpeed;
            

            parameters.deploy = states.frozen != states.current;
            parameters.retract = states.frozen == states.current;
            parameters.inflate = isInflated;
        }
        
        /// <summary>
        /// Set from outside this class; StateLanded reads it to decide whether bouncing is
        /// possible.
        /// </summary>
        public bool isInflated { get; set; }
        
        //-----------------------------------------
        // ROTATION
        public float rotationSpeed = 10;

        /// <summary>
        /// Threshold on horizontal speed for tilting; updateRotation compares squared values, so
        /// 0.5 means |vx| must exceed 0.5.
        /// </summary>
        [Range(0, 1)]
        public float rotationVelocityThreashold = .5f;
        /// <summary>
        /// Tilt used while moving: updateRotation applies it with the sign opposite to the
        /// horizontal velocity.
        /// </summary>
        public Angle targetAngle = Angle.fromDegrees(90);
            
        /// <summary>
        /// Angular speeds in degrees per second between which the torsion cursor grows from 0 to 1;
        /// below the minimum, torsion relaxes toward 0.
        /// </summary>
        public float torsionMinAngularSpeed = 10;
        public float torsionMaxAngularSpeed = 100;
        public float torsionCursorFactor = 0.9f;

        /// <summary>
        /// Rates at which torsion eases toward its goal: the increase rate while rotating fast
        /// enough, and the decrease rate otherwise.
        /// </summary>
        public float torsionIncreaseSpeed = 0.9f;
        public float torsionDecreaseSpeed = 0.9f;

        private Angle rotation;
        private Angle targetRotation;
        private float torsion;

        /// <summary>
        /// Zeroes the tracked angle and the transform's z rotation together; it is used when hiding
        /// inside a stone so the jellyfish reappears upright.
        /// </summary>
        protected void resetRotation()
        {
            rotation = Angle.zero;

            transform.eulerAngles = transform.eulerAngles.z(rotation.deg);
        }

        /// <summary>
        /// Eases the z rotation toward a target angle and turns the resulting angular speed into a
        /// torsion pose on the animator's torsion layer.
        /// </summary>
        private void updateRotation(float _dt)
        {
            float shorterC = rotationSpeed;
            
            Angle targetRotationNew;
            float computedRotationSpeed;
            // A state override supplies both the target and the rate, for example the path angle
            // while entering or exiting a stone.
            if (states.current.overrideTargetRotation(out targetRotationNew, out computedRotationSpeed, _dt))
            {
                shorterC = computedRotationSpeed;
                targetRotation = targetRotationNew;
            }
            else
            {
                // Moving right (vx > 0) targets -targetAngle, so -90 degrees by default; moving
                // left targets +90; below the threshold the target is upright.
                if (actualVelocity.x * actualVelocity.x > rotationVelocityThreashold * rotationVelocityThreashold)
                    targetRotation = -targetAngle * Mathf.Sign(actualVelocity.x);
                else
                    targetRotation = Angle.zero;

            }


            // Exponential approach: each frame covers delta × rate × dt. From 0 to -90 degrees at
            // rate 10 with dt 0.016, the step is -14.4 degrees.
            Angle delta = Angle.getShortestDelta(rotation, targetRotation);
            Angle speed = delta * shorterC * _dt;
            
            rotation += speed;
            
            // torsion
            float angularSpeed = speed.deg / _dt;
            // The step above divided by dt, in degrees per second; for example, -14.4 degrees over
            // 0.016 s gives -900.
            float angularSpeedAbs = Mathf.Abs(angularSpeed);
            bool torsionActive = angularSpeedAbs > torsionMinAngularSpeed;
            
            // Maps |angular speed| to a 0-to-1 cursor between the two thresholds; with 10 and 100,
            // a speed of 55 gives 0.5. Faster speeds give values above 1.
            float cursor = ((angularSpeedAbs - torsionMinAngularSpeed) / (torsionMaxAngularSpeed - torsionMinAngularSpeed));
            // Torsion leans against the turn: a positive angular speed gives a negative goal and a
            // negative speed gives a positive goal.
            float dtorsion = torsionActive ? ((angularSpeed > 0 ? -cursor : cursor)) : 0;
            
            float torsionSpeed = torsionActive ? torsionIncreaseSpeed : torsionDecreaseSpeed;
            // Torsion eases toward its goal; at rate 0.9 with dt 0.02 it covers 1.8% of the
            // remaining gap per frame.
            torsion += (dtorsion - torsion) * torsionSpeed * _dt;
            
            // Torsion is mapped into the clip's normalized time: t = factor × torsion × 0.5 + 0.5,
            // so a torsion of -0.5 with factor 0.9 gives t = 0.275. Mathf.Lerp clamps t to 0..1
            // before blending between the cursor bounds.
            animator.Play(AnimStates.torsion, AnimLayers.torsion, Mathf.Lerp(torsionCursorMin, torsionCursorMax, torsionCursorFactor * torsion * 0.5f + 0.5f));
            transform.eulerAngles = transform.eulerAngles.z(rotation.deg);
        }

        /// <summary>
        /// Path teleports only matter while leaving a stone, since only then does the jellyfish
        /// advance along the exit path.
        /// </summary>
        void IEventListener<TeleportOnPathEvent>.onEvent(TeleportOnPathEvent _data)
        {
            if (states.exitStone != states.current)
                return;
            states.exitStone.onEvent(_data);
        }

        /// <summary>
        /// Forwarded only to the attracted state, which itself ignores the event unless it is
        /// waiting for the attractor to finish.
        /// </summary>
        void IEventListener<AttractionEndEvent>.onEvent(AttractionEndEvent _data)
        {
            if (states.attracted != states.current)
                return;
            states.attracted.onEvent(_data);
        }

        /// <summary>
        /// Accepts every attraction query; what follows is decided when an AttractionEvent arrives.
        /// </summary>
        void IEventListener<AttractionQuery>.onEvent(AttractionQuery _data)
        {
            _data.acceptQuery = true;
        }

        /// <summary>
        /// Only the Start phase is handled. The event must be stored before the switch, because
        /// StateAttracted reads it on its next update. If already attracted, the setter skips
        /// onStateEnter, so the new event replaces the old one without resetting the attraction
        /// phase.
        /// </summary>
        void IEventListener<AttractionEvent>.onEvent(AttractionEvent _data)
        {
	        switch (_data.state)
            {
                case AttractionEvent.State.Start:
                  states.attracted.attractionEvent = _data;
                  states.current = states.attracted;
                    break;
            }   
        }
        
		void IEventListener<BounceEvent>.onEvent(BounceEvent _data)
		{
			states.current.onEvent(_data);
		}


		/// <summary>
		/// A stim whose feedback player is this jellyfish's own comes from its own yap and is
		/// ignored, so it does not answer itself.
		/// </summary>
		void IEventListener<FullscreenYapStim>.onEvent(FullscreenYapStim _stim)
		{
			if (_stim.feedbackPlayer == feedbackPlayer)
				return;

			states.current.onEvent(_stim);
		}

        //----------------------
        // Crystal stuff

        private void onCrystalTrigger(TriggerData _data)
        {
            // Counts crystal triggers entered minus exited, so overlapping crystals keep
            // isActivatingCrystal true until the jellyfish has left all of them.
            switch (_data.state)
            {
                case TriggerData.State.Enter:
                    activatingCrystalCount++; 
                    break;
                case TriggerData.State.Exit:
                    activatingCrystalCount--;
                    break;
            }
        }

        /// <summary>
        /// Only triggers sent by a Crystal are counted; other trigger data is ignored.
        /// </summary>
        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            if (_data.sender is Crystal)
                onCrystalTrigger(_data);
        }

        int activatingCrystalCount;

        public bool isActivatingCrystal
        {
            get { return activatingCrystalCount > 0; }
        }

        [SerializeField] protected ParticleSystem trailParticles;

        /// <summary>
        /// Stops the trail instantly before replaying it, so repeated calls restart the trail
        /// instead of stacking it.
        /// </summary>
        protected void playTrail(bool _clear = false)
        {
            stopTrail(true);
            feedbackPlayer.play(bank.trail);
        }

        protected void stopTrail(bool _instant = false)
        {
            feedbackPlayer.stop(bank.trail, _instant);
        }

        protected void playIdle()
        {
            feedbackPlayer.play(bank.idle);
        }
        
        protected void stopIdle()
        {
            feedbackPlayer.stop(bank.idle, false);
        }
        
        /// <summary>
        /// Always refuses direct attraction here; attraction instead arrives through
        /// AttractionQuery and AttractionEvent.
        /// </summary>
        public bool attract(IAttractor _attractor)
        {
            return false;
        }

        //----------------------
        // Follow player

        void IEventListener<FollowPlayerEvent>.onEvent(FollowPlayerEvent _data)
        {
            // Only an idle jellyfish reacts. With the Spirit power it follows the player if no
            // jellyfish is following yet; without it, it enters its linked stone when the stone
            // allows.
            if (states.current != states.idle)
                return;

            PlayerController player = Manager.main.player;
            if (player.hasPower(PlayerController.Power.Spirit))
            {
                if (states.follow.canEnterState)
                {
                    // The player must be set before switching, because StateFollow.onStateEnter
                    // attaches the spiritual link to param.player.
                    states.follow.param.player = player;
                    states.current = states.follow;
                }
                    
            }
            else if(jellyfishStone && jellyfishStone.jellyfishCanEnter())
                states.current = states.enterStone;
        }
        
        //---------------------
        // inside stone state
        
        [Serializable]
        protected class StateEnterStone : State
        {
	        /// <summary>
	        /// StateEnterStone moves the jellyfish along the stone's entrance path at this speed in
	        /// units per second; a 10-unit path at 5 takes about 2 s.
	        /// </summary>
	        public float speed = 5;
	        public float rotationSpeed = 5;

            float distanceMax;
            Angle targetRotation;

            float distanceDone;

            public override void onStateEnter()
            {
                base.onStateEnter();
                distanceMax = owner.jellyfishStone.entrancePath.ribbon.totalLength;
                distanceDone = 0;
                owner.writeArchive(PersistentState.InsideStone);
                owner.jellyfishStone.onJellyfishWillEnterStone();
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                
                CinematicPath path = owner.jellyfishStone.entrancePath;
                // Clamping keeps the sampled position on the path even after distanceDone passes
                // the end in the final frame.
                float distanceClamped = Mathf.Clamp(distanceDone, 0, distanceMax);
                
                Vector2 worldPos;
                Angle angle;
                path.getWorldPos2dAngleAtDistance(distanceClamped, out worldPos, out angle);
                owner.transform2D.position = worldPos;
                targetRotation = angle;
                
                distanceDone += _dt * speed;
                // The stone is notified before the switch to insideStone, which deactivates the
                // GameObject and stops its feedback.
                if (distanceDone > distanceMax)
                {
                    owner.jellyfishStone.onJellyfishEnterStone();
                    owner.states.current = owner.states.insideStone;
                }
            }

            public override bool overrideTargetRotation(out Angle _targetRotation, out float _rotationSpeed, float _dt)
            {
                _targetRotation = targetRotation;
                _rotationSpeed = rotationSpeed;
                return true;
            }

            public override bool overrideAnimSpeed(out float _speed)
            {
                _speed = speed;
                return true;
            }
        }

        [Serializable]
        protected class StateExitStone : State
        {
	        /// <summary>
	        /// StateExitStone moves out along the exit path at this speed; speedFactor is set to 0
	        /// while a cutscene pause is running.
	        /// </summary>
	        public float speed = 5;
	        public float rotationSpeed = 2;
            /// <summary>
            /// Cast through the Interface attribute; null means the jellyfish just goes idle at the
            /// end of the path.
            /// </summary>
            [Tooltip("the GPE that the jellyfish will activate at the end of the exit path. Can be null (in that case the jellyfish will stay in position")]
            [Interface(typeof(IJellyfishActivableGpe))] public BaseMonoBehaviour m_activableGpe;

            private IJellyfishActivableGpe activableGpe
            {
                get { return (IJellyfishActivableGpe)m_activableGpe; }
            }

            float distanceMax;
            Angle targetRotation;

            float distanceDone;
            float speedFactor = 1;

            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.enableFollowTrigger(false);
                owner.playTrail(true);
                distanceMax = owner.jellyfishStone.exitPath.ribbon.totalLength;
                distanceDone = 0;
                owner.writeArchive(PersistentState.AfterExitStone);
                if (activableGpe != null && activableGpe.requireActivationCutscene())
                    Manager.main.player.ai.beginControl(PlayerAI.Mode.Wait);
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                
                CinematicPath path = owner.jellyfishStone.exitPath;
                float distanceClamped = Mathf.Clamp(distanceDone, 0, distanceMax);
                
                Vector2 worldPos; Angle angle;
                path.getWorldPos2dAngleAtDistance(distanceClamped, out worldPos, out angle);
                owner.transform2D.position = worldPos;
                targetRotation = angle;
                distanceDone += _dt * speed * speedFactor;
                
                // At the end of the path, with no GPE it becomes idle, which re-enables the follow
                // trigger. With a GPE, it activates it, plays the activation feedback and is
                // consumed.
                if (distanceDone > distanceMax)
                {
                    if (activableGpe == null)
                    {
                        owner.states.current = owner.states.idle;
                    }
                    else
                    {
                        activableGpe.onJellyFishActivate();
                        owner.feedbackPlayer.play(owner.bank.activateGpe);
                        owner.states.current = owner.states.consumed;
                    }
                }
            }

            public override bool overrideTargetRotation(out Angle _targetRotation, out float _rotationSpeed, float _dt)
            {
                _targetRotation = targetRotation;
                _rotationSpeed = rotationSpeed;
                return true;
            }

            public override bool overrideAnimSpeed(out float _speed)
            {
                _speed = speed;
                return true;
            }

            
            /// <summary>
            /// Jumps to the teleport distance and calls onStateUpdate with dt 0, which snaps the
            /// position without advancing; if that distance is past the path length, this call
            /// finishes the exit at once.
            /// </summary>
            internal void onEvent(TeleportOnPathEvent _data)
            {
                owner.feedbackPlayer.stop(owner.bank.trail);
                distanceDone = _data.distance;
                onStateUpdate(0);
                owner.feedbackPlayer.play(owner.bank.trail);
                
                // When a cutscene is needed, progress along the path is paused for 3 seconds while
                // the GPE plays its activation cutscene.
                if(activableGpe != null && activableGpe.requireActivationCutscene())
                {
                    owner.StartCoroutine(waitOnPath(3));
                    activableGpe.doActivationCutscene();
                }
                
            }

            /// <summary>
            /// Coroutine run on the owner: it zeroes speedFactor, waits, then restores the value
            /// saved before the pause.
            /// </summary>
            IEnumerator waitOnPath( float _forSeconds)
            {
                var restoreSpeedFactor = speedFactor;
                speedFactor = 0;
                yield return Wait.forSeconds(_forSeconds);
                speedFactor = restoreSpeedFactor;
            }
        }

        [Serializable]
        protected class StateInsideStone : State
        {
            /// <summary>
            /// Set by goInsideStone just before entering; onStateExit resets it, so the instant
            /// flag applies to one entry only.
            /// </summary>
            public Param param;
            
            public struct Param 
            {
                public bool instant;

                public void reset()
                {
                    instant = false;
                }
            }

            /// <summary>
            /// Hides the jellyfish by deactivating its GameObject, which also stops Unity from
            /// calling Update on it. It stops all feedback, instantly if requested, clears the tilt
            /// and saves InsideStone.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.feedbackPlayer.stopAll(param.instant);
                gameObject.SetActive(false);
                owner.resetRotation();
                owner.writeArchive(PersistentState.InsideStone);
            }

            public override void onStateExit()
            {
                base.onStateExit();
                gameObject.SetActive(true);
                param.reset();
            }
        }
        
        [Serializable]
        protected class StateConsumed : State
        {
	        /// <summary>
	        /// Final state: Consumed is saved, trail and idle feedback stop, and the GameObject is
	        /// deactivated. Nothing shown reactivates it, and both stone entry points return early
	        /// once consumed.
	        /// </summary>
	        public override void onStateEnter()
            {
                base.onStateEnter();
                owner.writeArchive(PersistentState.Consumed);
	            owner.stopTrail();
                owner.stopIdle(); 
	            gameObject.SetActive(false);
            }
        }

        public JellyfishStone jellyfishStone { get; set; }

        /// <summary>
        /// May be called before Start, so it first selects the starting state. A consumed jellyfish
        /// stays consumed. An instant release goes straight to idle; otherwise it travels the exit
        /// path.
        /// </summary>
        public void onStoneRelease(bool _instant)
        {
            trySelectFirstState();
            
            if (states.current == states.consumed)
                return;
            
            if (_instant)
                states.current = states.idle;
            else
                states.current = states.exitStone;
        }

        /// <summary>
        /// Ignored once consumed; the instant flag tells StateInsideStone whether to cut feedback
        /// immediately.
        /// </summary>
        public void goInsideStone(bool _instant)
        {
            if (states.current == states.consumed)
                return;
            states.insideStone.param.instant = _instant;
            states.current = states.insideStone;
        }

        /// <summary>
        /// Moves the transform directly; this happens outside a state update, so the velocity
        /// measure in Update does not see the jump.
        /// </summary>
        public void teleport(Vector2 _position)
        {
            transform.position2d(_position);
            playTrail(true);
        }

        ActivableGpeQueryResult IActivableGpe.queryActivation()
        {
            return ActivableGpeQueryResult.Discard;
        }

        /// <summary>
        /// Applies the activator's season immediately and then calls the completion callback in the
        /// same call.
        /// </summary>
        void IActivableGpe.onActivation(GpeActivator _activator, Action _activationDoneCallback)
        {
            reactToSeason(_activator.season);
            _activationDoneCallback();
        }

        bool IActivableGpe.shouldCancelActivation(GpeActivator _activator)
        {
            return false;
        }

        [Serializable]
        protected class StateGrounded : State
        {
            [UsedImplicitly]
            public GameObject spawn;
            private GameObject spawnInstance;

            /// <summary>
            /// Calls base first, which plays the yap unless the jellyfish is in a crystal. The
            /// spawn happens either way, but only once, because spawnInstance is checked; the
            /// instance is parented to the jellyfish at its position.
            /// </summary>
            public override void onEvent(FullscreenYapStim _stim)
            {
                base.onEvent(_stim);
                if (!spawnInstance)
                {
                    spawnInstance = BaseMonoBehaviour.instantiate<GameObject>(spawn);
                    spawnInstance.transform.parent = owner.transform;
                    spawnInstance.transform.position = owner.transform.position;
                }
            }
        }

        [Serializable]
        protected class StateHeadGround : State
        {
            public enum Mode
            {
                nearPlayer,
                underItself
            }

            /// <summary>
            /// Move rate as a fraction of the remaining distance per second; at 0.9, a 2-unit gap
            /// with dt 0.02 closes by 0.036.
            /// </summary>
            public float restorePositionSpeed = 0.9f;
            public float restoreAltitude = 1;
            public float speed = 0.9f;
            public Mode mode = Mode.underItself;

            private Vector2 targetPos = Vector2.zero;

            /// <summary>
            /// Following is disabled during the descent, and the ground target is computed once, on
            /// entry.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.enableFollowTrigger(false);
                computeTarget();
            }

            public override void onStateExit()
            {
                base.onStateExit();
                owner.enableFollowTrigger(true);
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // If winter ends during the descent, the jellyfish returns to idle, and
                // onStateExit re-enables following.
                if (Manager.seasons.season != Season.Winter)
                {
                    owner.states.current = owner.states.idle;
                    return;
                }

                Vector2 delta = targetPos - owner.transform2D.position;
                float distance = delta.magnitude;
                // Closes the gap exponentially and becomes grounded once within 0.05 units of the
                // target.
                if (distance > 0.05f)
                    owner.transform2D.position += delta * speed * _dt;
                else
                    owner.states.current = owner.states.grounded;
            }

            /// <summary>
            /// Casts a 100-unit ray straight down, from the player's position when in nearPlayer
            /// mode and coming from follow, otherwise from the jellyfish's own position. If nothing
            /// is hit, targetPos keeps its previous value, which is Vector2.zero before any hit.
            /// </summary>
            private void computeTarget()
            {
                Vector2 origin = owner.transform2D.position;
                if (mode == Mode.nearPlayer && owner.states.previous == owner.states.follow)
                    origin = Manager.main.player.transform2D.position;

                RayCastParams rayParams = new RayCastParams();
                rayParams.startPos = origin;
                rayParams.endPos = origin - Vector2.up * 100;
                rayParams.depth = owner.transform.position.z;
                rayParams.callback = raycastCallback;
                rayParams.collisionGroup = (CollisionGroupCategories)default(CollisionGroup);

                RayCastResult result = PhysicsWorld.collision.raycast(ref rayParams);
                if (result.success)
                    targetPos = result.posAtTOI;
            }

            /// <summary>
            /// Returns true only for fixtures whose shape is a chain, so the ray test is limited to
            /// chain-shaped fixtures.
            /// </summary>
            private bool raycastCallback(Fixture _fixture, int _index)
            {
                return _fixture.Shape.ShapeType == ShapeType.Chain;
            }
        }

        [Serializable]
        protected class StateAttachedToPath : State
        {
            /// <summary>
            /// Must be assigned before entering this state, because onStateEnter samples it at
            /// once.
            /// </summary>
            public Spline path { get; set; }

            public override void onStateEnter()
            {
                base.onStateEnter();
                // Snaps to the start of the spline, converting its local point into world space.
                owner.transform2D.position = path.transform.TransformPoint(path.getPosAtDistance(0));
            }
        }

        [Serializable]
        protected class StateAttracted : State
        {
            /// <summary>
            /// Attraction phases: approach the attraction point, then ask the attractor to take the
            /// jellyfish, wait for it to finish, and end consumed.
            /// </summary>
            private enum AttractionState
            {
                ReachAttractor,
                AttractorReached,
                WaitingAttractorToEnd,
                AttractionDone
            }

            public float attractionSpeed = 0.9f;

            private AttractionState attractionState;

            public AttractionEvent attractionEvent { get; set; }

            public override void onStateEnter()
            {
                base.onStateEnter();
                // Each entry restarts from the approach phase; a repeated Start event while
                // already attracted does not come through here.
                attractionState = AttractionState.ReachAttractor;
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                switch (attractionState)
                {
                    case AttractionState.ReachAttractor:
                    {
                        Vector2 delta = attractionEvent.attractionPoint.position2d() - owner.transform2D.position;
                        float distance = delta.magnitude;
                        // Exponential approach to the attraction point; the reached phase starts
                        // once within 0.2 units.
                        if (distance > 0.2f)
                            owner.transform2D.position += delta * attractionSpeed * _dt;
                        else
                            attractionState = AttractionState.AttractorReached;
                        break;
                    }
                    case AttractionState.AttractorReached:
                    {
                        // Sends the query to the attractor's GameObject every frame of this phase.
                        // For Eat, it moves on only once the query is taken, otherwise it asks
                        // again next frame; Land switches to the landed state.
                        AttractionEndQuery query = new AttractionEndQuery();
                        query.sender = owner;
                        ((Component)attractionEvent.sender).gameObject.sendEvent(query, false, false);

                        switch (attractionEvent.type)
                        {
                            case AttractionEvent.Type.Eat:
                                if (query.takeQuery)
                                    attractionState = AttractionState.WaitingAttractorToEnd;
                                break;
                            case AttractionEvent.Type.Land:
                                states.current = states.landed;
                                break;
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Only completes when waiting: it plays the flower-touch feedback and ends consumed.
            /// </summary>
            public void onEvent(AttractionEndEvent _data)
            {
                if (attractionState != AttractionState.WaitingAttractorToEnd)
                    return;

                owner.feedbackPlayer.play(owner.bank.touchFlower);
                attractionState = AttractionState.AttractionDone;
                states.current = states.consumed;
            }
        }

        [Serializable]
        protected class StateLanded : State
        {
            public BounceTrigger bounceTrigger;

            /// <summary>
            /// The bounce trigger starts disabled and is enabled only while landed and inflated.
            /// </summary>
            public override void init(JellyfishController _owner)
            {
                base.init(_owner);
                if (bounceTrigger)
                    bounceTrigger.enabled = false;
            }

            /// <summary>
            /// Inflation is sampled once on entry, so inflating after landing does not enable
            /// bouncing until the state is entered again.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.enableFollowTrigger(false);
                bounceTrigger.enabled = owner.isInflated;
            }

            public override void onStateExit()
            {
                base.onStateExit();
                owner.enableFollowTrigger(true);
                bounceTrigger.enabled = false;
            }

            /// <summary>
            /// A bounce fires the animator trigger only if the bounce trigger is enabled and the
            /// jellyfish is still inflated.
            /// </summary>
            public override void onEvent(BounceEvent _data)
            {
                base.onEvent(_data);
                if (!bounceTrigger.enabled)
                    return;
                if (!owner.isInflated)
                    return;
                owner.parameters.bounce = true;
            }

            /// <summary>
            /// Replaces the base yap reaction entirely, so no yap sound is played. It starts
            /// following the player if no jellyfish is following yet.
            /// </summary>
            public override void onEvent(FullscreenYapStim _stim)
            {
                if (states.follow.canEnterState)
                {
                    states.follow.param.player = Manager.main.player;
                    states.current = states.follow;
                }
            }
        }

        [Serializable]
        protected class StateFollow : State
        {
            public struct Param
            {
                public PlayerController player;

                internal void clear()
                {
                    player = null;
                }
            }

            [Asset]
            public SpiritualLink spiritualLinkPrefab;
            public Transform spiritualLinkAttach;
            /// <summary>
            /// The player to follow; it is set before entering and cleared on exit.
            /// </summary>
            public Param param;

            public float followSpeed = 0.9f;
            public float followSpeedOutsideScreen = 2.9f;
            public float inflateFollowRectFactor = 1;
            public float deflateFollowRectFactor = 0.5f;
            public float altitude = 1;
            public float radius = 0.2f;

            private float speedFactor = 1;

            /// <summary>
            /// Static, so the count is shared by every jellyfish. canEnterState therefore lets only
            /// one jellyfish follow at a time.
            /// </summary>
            private static int followCount { get; set; }

            public bool canEnterState
            {
                get { return followCount == 0; }
            }

            private SpiritualLink spiritualLinkInstance { get; set; }

            private Vector2 target
            {
                get
                {
                    Vector2 pos = param.player.transform2D.position;
                    pos.y += altitude;
                    return pos;
                }
            }

            /// <summary>
            /// Counts this follower, creates the spiritual link once and reuses it on later
            /// entries, attaches it between this jellyfish and the player, and tells the linked
            /// stone it was touched.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                followCount++;

                if (!spiritualLinkInstance)
                {
                    spiritualLinkInstance = BaseMonoBehaviour.instantiate<SpiritualLink>(spiritualLinkPrefab, _link => _link.transform.parent = owner.transform.parent);
                    owner.feedbackPlayer.play(owner.bank.linkToPlayer);
                }

                spiritualLinkInstance.attach(spiritualLinkAttach, param.player.transform, false);

                if (owner.jellyfishStone)
                    owner.jellyfishStone.onJellyfishTouchedByPlayer();
            }

            public override void onStateExit()
            {
                base.onStateExit();
                // Clamped at 0 so the shared count never goes negative.
                followCount = Mathf.Max(followCount - 1, 0);
                spiritualLinkInstance.detach(false);
                param.clear();
            }

            /// <summary>
            /// Frees the shared slot when destroyed while following, since onStatesDestroy only
            /// reaches the current state.
            /// </summary>
            public override void onStateDestroy()
            {
                base.onStateDestroy();
                followCount = Mathf.Max(followCount - 1, 0);
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // Chases a point altitude units above the player and stops moving once within
                // radius.
                Vector2 delta = target - owner.transform2D.position;
                float distance = delta.magnitude;
                if (distance > radius)
                {
                    speedFactor = Math2d.interpolateTo(speedFactor, 1, _dt, 5);
                    float insideFactor = Manager.camera.getInsideCameraRectFactor(owner.transform2D.position, deflateFollowRectFactor, inflateFollowRectFactor);
                    // The speed blends from followSpeed when the camera factor is 0 to
                    // followSpeedOutsideScreen when it is 1.
                    float currentSpeed = Mathf.Lerp(followSpeed, followSpeedOutsideScreen, insideFactor);
                    owner.transform2D.position += delta * currentSpeed * _dt * speedFactor;
                }

                // Saved every frame, so the archive keeps the latest position while following.
                owner.writeArchive(PersistentState.AfterFollowPlayer);
            }
        }

        [Serializable]
        protected class StateFrozen : State
        {
            /// <summary>
            /// Following is off while frozen; leaving the frozen state turns it back on.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.enableFollowTrigger(false);
            }

            public override void onStateExit()
            {
                base.onStateExit();
                owner.enableFollowTrigger(true);
            }
        }

        [Serializable]
        protected class StateIdle : State
        {
            /// <summary>
            /// Entering idle restarts the trail, plays the idle feedback and re-enables following,
            /// which also covers states such as exitStone that disable following without
            /// re-enabling it on exit.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.playTrail(false);
                owner.playIdle();
                owner.enableFollowTrigger(true);
            }
        }
    }
}
