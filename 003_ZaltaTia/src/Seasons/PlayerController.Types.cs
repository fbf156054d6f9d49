/*
 * Nested types of the player controller: the slide, cheat and fall states, the StateList that owns
 * state changes, a 2D wrapper over the Unity transform, an input facade over the in-game actions,
 * and an animator facade with a linear range remapper. Control flows through StateList: its
 * current setter exits the old state, resets the timers and enters the new one, and update runs
 * the current state and then advances those timers. States move the player through transform2D,
 * read input through gamepad, and push animation values through the animator parameters. Most
 * values are read live from InputManager or the Animator on each access rather than cached.
 */
using UnityEngine;
using System;
using Swing;
using InControl;
using Swing.Farseer.Stick;
using UnityObject = UnityEngine.Object;
using Debug = UnityEngine.Debug;
namespace ZaltaTia.Seasons
{
  public abstract partial class PlayerController : BaseMonoBehaviour<PlayerController>,
    IPlayerController,
    IEventListener<BounceQuery>,
    IEventListener<BounceEvent>,
    IEventListener<StuckOnPlatformEvent>,
    IEventListener<TravelRibbonEvent>,
    IEventListener<TwistReleaseSequenceEvent>,
    IEventListener<TeleportEvent>,
    IEventListener<RitualSteleEvent>,
    IEventListener<WindStim>,
    IEventListener<ClimbRibbonEvent>,
    IEventListener<GrantPowerEvent>,
    IEventListener<GardianGrantSeasonSequenceEvent>,
    IEventListener<GiveControlBackEvent>,
    IEventListener<StickingShapeEvent>,
    IEventListener<WindStoneTravelEvent>,
    IEventListener<AnchorEvent>,
    IEventListener<VortexGrabEvent>,
    IEventListener<EelExpulseEvent>,
    IEventListener<MeteorTravelEvent>,
    IEventListener<FogStim>,
    IEventListener<PuddleGrabRequest>,
    IEventListener<PuddleGrabEvent>,
    IAnimatorListener<PlayerAnimatorStateProxy>
  {
    /// <summary>
    /// Is descending a slope when on the floor only for now, ths is why the vertical gravity component is not applied.
    /// See Slide class
    /// </summary>
    protected partial class StateSlide : State
    {
      /// <summary>
      /// Keeps only the part of the actual velocity that lies along the stuck edge, as an unsigned
      /// speed, then snaps the player onto the stick surface. Example: velocity (3,-4) on an edge
      /// with direction (1,0) projects to (3,0), so slideSpeed is 3. The direction of travel is not
      /// stored here; each update derives it from the edge angle.
      /// </summary>
      public override void onStateEnter()
      {
        base.onStateEnter();
        DebugExt.Assert(stick.isSticked, "Player is not sticked, should not be in Slide state!");
        Vector2 spdAlongEdge = owner.actualVelocity.project(stick.stickEdge.dir);
        slideSpeed = spdAlongEdge.magnitude;
        Vector2 pos, normal;
        // Only the position is used; the computed normal is discarded.
        stick.computePosAndNormal(out pos, out normal);
        transform2D.position = pos;
      }

      public override void onStateUpdate(float _dt)
      {
        base.onStateUpdate(_dt);
        DebugExt.Assert(stick.isSticked, "Player is not sticked, should not be in Slide state!");
        // Losing contact ends the slide before any movement is applied this frame, so the fall
        // state starts from the unmoved position.
        if (!stick.checkStick())
        {
          states.current = states.fall;
          return;
        }
        Angle angle = stick.stickEdge.angle;
        float rad = angle.rad;
        // The slide direction along the edge is the opposite of the angle's sign. Mathf.Sign
        // returns 1 for 0, so an angle of exactly 0 would move in the negative direction.
        float radSign = Mathf.Sign(rad);
        float moveAmount = slideSpeed * _dt;
        Vector2 nextPos;
        Vector2 nextNormal;
        bool couldMove = stick.moveAlongEdge(moveAmount * -radSign, slideSpeed, true, out nextPos, out nextNormal);
        // The position is written even when the move fails, so the player still stops at the
        // reachable end of the current shape.
        transform2D.position = nextPos;
        if (!couldMove)
        {
          return; //we're at an edge of the current sticked shape and there was nothing to snap on
        }
        // The floor check runs after the move, so the frame that reaches a floor edge still slides
        // onto it before switching to idle.
        if (stick.stickEdge.type == EdgeType.Floor)
        {
          states.current = states.idle; //we can get back to the floor
          return;
        }
        //increase the slide speed by projecting gravity on the edge
        float gravityOnSlopeLength = gravity.y * Mathf.Sin(rad) * -radSign;
        float newSpeed = Mathf.Sqrt((2 * gravityOnSlopeLength * moveAmount) + slideSpeed.sqr());
        slideSpeed = newSpeed;
      }
      /// <summary>
      /// A sliding player may still open the season selector and yap, unlike the cheat state, which
      /// blocks the selector.
      /// </summary>
      public override bool canOpenSeasonSelector()
      {
        return true;
      }

      public override bool canYap()
      {
        return true;
      }
    }
    /// <summary>
    /// Enum.GetValues allocates a new array on each call, so the value lists of both enums are
    /// built once here and shared for iteration.
    /// </summary>
    public static class PowerExt
    {
      public static readonly Power[] powerValues = (Power[])Enum.GetValues(typeof(Power));
      public static readonly PowerMask[] powerMaskValues = (PowerMask[])Enum.GetValues(typeof(PowerMask));
    }
    /// <summary>
    /// Debug free-flight state: the player is moved straight from input at speed or hyperSpeed
    /// units per second, with no velocity or gravity.
    /// </summary>
    [Serializable]
    protected class StateCheat : State
    {
      public float speed = 10;
      public float hyperSpeed = 20;

      /// <summary>
      /// Prepares free flight: raises the animator cheating flag, detaches from any surface, zeroes
      /// velocity and resets the visual's local offset and rotation while keeping its z. It also
      /// hands control back from the AI so gamepad.raw stops returning the AI device, and clears
      /// any opaque or in-progress fade.
      /// </summary>
      public override void onStateEnter()
      {
        base.onStateEnter();
        parameters.cheating = true;
        stick.unstick();
        owner.velocity = Vector2.zero;
        owner.visual.transform.localPosition = new Vector3(0, 0, owner.visual.transform.localPosition.z);
        owner.visual.transform.localRotation = Quaternion.identity;
        if (owner.ai.isInControl)
        {
          owner.ai.endControl();
        }
        if (Manager.ui.fade.fadeOpaque || Manager.ui.fade.fading)
        {
          Manager.ui.fade.fadeIn(-1, true, null, false, UIFadeEffect.Type.BlackFade);
        }
        //force a teleport to send events
        if (!Manager.camera.isMain(owner.subject))
        {
          // The subject is unregistered before it is registered again, and onTeleport is raised
          // only after that, and only when the camera was not already following it.
          Manager.camera.unregister(owner.subject, 0);
          Manager.camera.register(owner.subject, true, 0);
          owner.subject.onTeleport();
        }
      }

      public override void onStateExit()
      {
        base.onStateExit();
        parameters.cheating = false;
      }

      /// <summary>
      /// Toggles the state from the cheat input: outside it, holding the cheat combination enters
      /// it; inside it, releasing either button returns to fall, so normal physics resumes from
      /// wherever the player floats.
      /// </summary>
      public void checkCheat()
      {
        if (owner.states.current != this)
        {
          if (gamepad.cheat)
          {
            owner.states.current = owner.states.cheat;
          }
        }
        else
        {
          if (!gamepad.cheat)
          {
            owner.states.current = owner.states.fall;
          }
        }
      }

      public override void onStateUpdate(float _dt)
      {
        base.onStateUpdate(_dt);
        // Reads the spirit move action directly rather than going through gamepad, so the AI and
        // input-disabled routing in Gamepad.raw does not apply here. Example: move (1,0) at speed
        // 10 with dt 0.02 moves 0.2 units right.
        Vector2 inputVec = InputManager.inGameSpiritActions.move;
        inputVec *= InputManager.inGameActions.cheatHyperSpeed ? hyperSpeed : speed;
        transform2D.position += inputVec * _dt;
      }
      public override bool canOpenSeasonSelector()
      {
        return false;
      }

      public override bool canYap()
      {
        return true;
      }
    }
    /// <summary>
    /// Serialized holder with one instance per state, so each state's tuning comes from the
    /// inspector; the current setter is the single place where a state change happens.
    /// </summary>
    [Serializable]
    protected class StateList
    {
      public StateIdle idle;
      public StateFall fall;
      public StateInfiniteFall infiniteFall;
      public StateBounce bounce;
      public StateSlide slide;
      public StateSit sit;
      public StateTravelRibbon travelRibbon;
      public StateTravelWindStone travelWindStone;
      public StateTravelMeteor travelMeteor;
      public StateTeleport teleport;
      public StateSeasonRitual seasonRitual;
      public StatePossessionRitual possessionRitual;
      public StateSeasonChange seasonChange;
      public StateSwim swim;
      public StateGrab grab;
      public StateClimbRibbon climb;
      public StateGardianGrantSeason gardianGrantSeason;
      public StateAnchor anchor;
      public StateInsideVortex insideVortex;
      public StateEelExpulse eelExpulse;
      public StateUnactive unactive;
      public StateTwistRelease twistRelease;
      public StateTravelPuddle travelPuddle;
      public StateCheat cheat;

      /// <summary>
      /// Set only on a real change between two different states; it stays null until the second
      /// state is entered, because the first assignment skips it.
      /// </summary>
      public State prev { get; private set; }
      [NotNull]
      public State current
      {
        get
        {
          return m_current;
        }
        set
        {
          // Null is rejected by an assertion; the state machine always has a state once started.
          DebugExt.AssertException(value != null, "don't set currentState to null!");
          // The very first assignment has no previous state to exit, so timers and prev are left
          // untouched.
          if (m_current == null) // this is the first case
          {
            setFirstState(value);
            return;
          }
          // Re-assigning the same state does nothing: no exit or enter runs, and the timer and
          // frame counter keep counting.
          if (m_current == value)
          {
            return;
          }
          // Order matters: the old state exits first, then timers reset and prev is recorded, and
          // m_current is switched before onStateEnter. If the new state's enter requests another
          // change (StateFall's enter runs an update tick), that nested change then exits the
          // state that is actually current.
          m_current.onStateExit();
          currentStateTimer = 0;
          currentStateFrameCounter = 0;
          prev = m_current;
          m_current = value;
          m_current.onStateEnter();
        }
      }
      State m_current;

      public float currentStateTimer { get; private set; }

      public int currentStateFrameCounter { get; private set; }

      /// <summary>
      /// Runs the current state, then advances the timers. If the update switched state, the reset
      /// timer of the new state immediately receives this frame's dt and a frame count of 1.
      /// </summary>
      internal void update(float _dt)
      {
        current.onStateUpdate(_dt);
        currentStateTimer += _dt;
        currentStateFrameCounter++;
      }

      /// <summary>
      /// m_current is assigned before onStateEnter, so a state change requested from inside the
      /// first enter takes the normal transition path instead of re-entering setFirstState.
      /// </summary>
      private void setFirstState([NotNull]State _state)
      {
        m_current = _state;//necessary to avoid recursive bug
        m_current.onStateEnter();
      }
    }
    /// <summary>
    /// 2D view over a Unity Transform; init must run before any property is used, since every
    /// accessor reads the stored transform.
    /// </summary>
    public sealed class Transform2D
    {
      Transform transform;

      public void init(Transform _transform)
      {
        transform = _transform;
      }

      /// <summary>
      /// Note that the z axis isn't changed
      /// </summary>
      public Vector2 position
      {
        get
        {
          return (Vector2)transform.position;
        }
        set
        {
          // Rebuilds the vector with the existing z, so depth ordering survives 2D moves.
          transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
      }
      public float angle
      {
        get
        {
          return transform.angle();
        }
        set
        {
          transform.angle(value);
        }
      }
      public Vector2 right
      {
        get
        {
          return (Vector2)transform.right;
        }
        set
        {
          // Assigning Transform.right or up rotates the whole transform to align that axis; the
          // Vector2 becomes a Vector3 with z = 0, so the rotation stays in the plane.
          transform.right = value;
        }
      }
      public Vector2 up
      {
        get
        {
          return (Vector2)transform.up;
        }
        set
        {
          transform.up = value;
        }
      }
    }
    /// <summary>
    /// Device abstraction: makes possible to have a generic input model for multiple gamepad
    /// </summary>
    protected class Gamepad
    {
      public PlayerController owner { get; set; }

      public InputDevice raw
      {
        get
        {
          // Device priority: AI control wins first, even when input is disabled; then disabled
          // input yields InputDevice.Null; then photo mode's device; otherwise the manager's
          // gamepad. Only raw follows this order, while the other members read InputManager
          // actions directly.
          if (owner.ai && owner.ai.isInControl)
          {
            return owner.ai.raw;
          }
          if (owner.inputDisabled)
          {
            return InputDevice.Null;
          }
          if (PhotoMode.isActive)
          {
            return PhotoMode.playerInputDevice;
          }
          return Manager.gamepad;
        }
      }
      public Vector2 seasonSelectorLeftStick
      {
        get
        {
          // Each axis is positive minus negative action value, clamped to [-1,1]; pressing both
          // directions fully gives 0.
          var x = Mathf.Clamp(InputManager.inGameActions.seasonSelectorRight.Value - InputManager.inGameActions.seasonSelectorLeft.Value, -1, 1);
          var y = Mathf.Clamp(InputManager.inGameActions.seasonSelectorUp.Value - InputManager.inGameActions.seasonSelectorDown.Value, -1, 1);
          return new Vector2(x, y);
        }
      }
      public Vector2 seasonSelectorRightStick
      {
        get
        {
          var x = Mathf.Clamp(InputManager.inGameActions.openSeasonSelectorWithStickRight.Value - InputManager.inGameActions.openSeasonSelectorWithStickLeft.Value, -1, 1);
          var y = Mathf.Clamp(InputManager.inGameActions.openSeasonSelectorWithStickUp.Value - InputManager.inGameActions.openSeasonSelectorWithStickDown.Value, -1, 1);
          return new Vector2(x, y);
        }
      }
      public Vector2 leftStick
      {
        get
        {
          return new Vector2(leftStickX, leftStickY);
        }
      }

      public bool hasLeftStickInput
      {
        get
        {
          return hasLeftStickXInput || hasLeftStickYInput;
        }
      }

      /// <summary>
      /// The dead zone is tested per axis with a strict greater-than. With minGamepadInput 0.2,
      /// input (0.15,0.15) has magnitude ≈ 0.21 but reports no input on either axis.
      /// </summary>
      public bool hasLeftStickXInput
      {
        get
        {
          return Mathf.Abs(leftStickX) > owner.minGamepadInput;
        }
      }

      public bool hasLeftStickYInput
      {
        get
        {
          return Mathf.Abs(leftStickY) > owner.minGamepadInput;
        }
      }

      /// <summary>
      /// Example: moveRight 0.8 and moveLeft 0.3 give 0.5.
      /// </summary>
      public float leftStickX
      {
        get
        {
          return Mathf.Clamp(InputManager.inGameActions.moveRight.Value - InputManager.inGameActions.moveLeft.Value, -1, 1);
        }
      }
      public float leftStickY
      {
        get
        {
          return Mathf.Clamp(InputManager.inGameActions.moveUp.Value - InputManager.inGameActions.moveDown.Value, -1, 1);
        }
      }
      public Vector2 rightStick
      {
        get
        {
          return new Vector2(rightStickX, rightStickY);
        }
      }
      /// <summary>
      /// Reads the same actions as seasonSelectorRightStick, so the right stick and the
      /// stick-driven selector share one input.
      /// </summary>
      public float rightStickX
      {
        get
        {
          return Mathf.Clamp(InputManager.inGameActions.openSeasonSelectorWithStickRight.Value - InputManager.inGameActions.openSeasonSelectorWithStickLeft.Value, -1, 1);
        }
      }
      public float rightStickY
      {
        get
        {
          return Mathf.Clamp(InputManager.inGameActions.openSeasonSelectorWithStickUp.Value - InputManager.inGameActions.openSeasonSelectorWithStickDown.Value, -1, 1);
        }
      }
      public PlayerAction jump
      {
        get
        {
          return InputManager.inGameActions.jump;
        }
      }
      public PlayerAction yap
      {
        get
        {
          return InputManager.inGameActions.yap;
        }
      }

      public bool openSeasonSelector
      {
        get
        {
          // The analog action counts as pressed only past 0.5, while the stick-open button counts
          // as soon as it is pressed.
          return InputManager.inGameActions.openSeasonSelector > 0.5f || rightStickOpensSelector;
        }
      }

      public bool rightStickOpensSelector
      {
        get
        {
          return InputManager.inGameActions.openSeasonSelectorWithStick.IsPressed;
        }
      }
      public PlayerAction yapCheat
      {
        get
        {
          return InputManager.inGameActions.debugYap;
        }
      }

      public bool cheat
      {
        get
        {
          // The combination is ignored without cheat support, or when a player spirit exists and
          // handles cheats itself; otherwise both cheat buttons must be held at once.
          if(!supportCheat)
          {
            return false;
          }
          if (Manager.main.playerSpirit != null && Manager.main.playerSpirit.handleCheat)
          {
            return false;
          }
          return InputManager.inGameActions.cheatFly1 && InputManager.inGameActions.cheatFly2;
        }
      }

      public bool cheatHyperSpeed
      {
        get
        {
           	return InputManager.inGameActions.cheatHyperSpeed;
        }
      }
      public bool debugWalkSlowly
      {
        get
        {
          return false;
        }
      }

      public bool debugPauseOnJump
      {
        get
        {
          // Reads only the first cheat button, so holding it alone already reports true here even
          // though cheat stays false.
          return InputManager.inGameActions.cheatFly1;
        }
      }
    }

    class JumpInfo
    {
      public float high;
      public float impulse;
    }
    /// <summary>
    /// Animator facade: parameter and state hashes are computed once when the type is initialized.
    /// animator and owner are not serialized and must be assigned at runtime before any member is
    /// used, while the blend and reference speed fields come from the inspector.
    /// </summary>
    [Serializable]
    public class AnimatorParameters
    {
      [NonSerialized]
      public Animator animator;
      [NonSerialized]
      public PlayerController owner;

      /// <summary>
      /// Each hash matches only the exact name in the animator controller; a name that does not
      /// exist in it drives nothing.
      /// </summary>
      public readonly static int randomHash = Animator.StringToHash("random");
      public readonly static int moveHash = Animator.StringToHash("move");
      public readonly static int idleWeightHash = Animator.StringToHash("idle weight");
      public readonly static int walkWeightHash = Animator.StringToHash("walk weight");
      public readonly static int runWeightHash = Animator.StringToHash("run weight");
      public readonly static int walkSpeedHash = Animator.StringToHash("walk speed");
      public readonly static int runSpeedHash = Animator.StringToHash("run speed");
      public readonly static int speedHash = Animator.StringToHash("speed");
      public readonly static int afraidAnimSpeedHash = Animator.StringToHash("afraid anim speed");
      public readonly static int jumpHash = Animator.StringToHash("jump");
      public readonly static int jumpAnimSpeedHash = Animator.StringToHash("jump anim speed");
      public readonly static int cheatingHash = Animator.StringToHash("cheating");
      public readonly static int stuckOnPlatformOnHash = Animator.StringToHash("stuck on platform on");
      public readonly static int stuckOnPlatformOffHash = Animator.StringToHash("stuck on platform off");

      public readonly static int instantSitHash = Animator.StringToHash("instant sit");
      public readonly static int instantSitSpiritHash = Animator.StringToHash("instant sit spirit");

      public readonly static int sittingHash = Animator.StringToHash("sitting");
      public readonly static int sittingSpiritHash = Animator.StringToHash("sitting spirit");
      public readonly static int sittingRandomEventHash = Animator.StringToHash("sitting random event");

      public readonly static int additiveRandomEventHash = Animator.StringToHash("additive random event");
      public readonly static int outSwimHeadHash = Animator.StringToHash("out swim head add");
      public readonly static int directClimbingWeightHash = Animator.StringToHash("direct climb weight");
      public readonly static int climbingHash = Animator.StringToHash("climbing");
      public readonly static int yapHash = Animator.StringToHash("yap");
      public readonly static int levitateHash = Animator.StringToHash("levitate");
      public readonly static int levitateRunHash = Animator.StringToHash("levitate run");
      public readonly static int afraidHash = Animator.StringToHash("afraid");
      public readonly static int climbRibbonHash = Animator.StringToHash("climb ribbon");
      public readonly static int anchorHash = Animator.StringToHash("anchor");
      public readonly static int insideGpeHash = Animator.StringToHash("inside gpe");
      public readonly static int inputFactorHash = Animator.StringToHash("input factor");
      public readonly static int swimSpeedMultiplierHash = Animator.StringToHash("swim speed multiplier");
      public readonly static int normalizedXSpeedHash = Animator.StringToHash("x speed");
      public readonly static int normalizedYSpeedHash = Animator.StringToHash("y speed");
      public readonly static int jumpBlendFactorXHash = Animator.StringToHash("jump blend factor x");
      public readonly static int onGroundHash = Animator.StringToHash("on ground");
      public readonly static int isJumpingHash = Animator.StringToHash("jumping");
      public readonly static int infiniteFallingHash = Animator.StringToHash("infinite fall");
      public readonly static int infiniteFallUturnHash = Animator.StringToHash("infinite fall uturn");

      /// <summary>
      /// These and the u-turn, jump-turn and run-stop hashes name animator states, used with
      /// CrossFadeInFixedTime or isInState rather than as parameters.
      /// </summary>
      public readonly static int jumpInHash = Animator.StringToHash("jump in");
      public readonly static int jumpLoopHash = Animator.StringToHash("jump loop");
      public readonly static int jumpOutHash = Animator.StringToHash("jump out");

      public readonly static int sitInHash = Animator.StringToHash("sit in");
      public readonly static int sitLoopHash = Animator.StringToHash("sit loop");
      public readonly static int sitOutHash = Animator.StringToHash("sit out");

      public readonly static int uTurnHash = Animator.StringToHash("u-turn");
      public readonly static int uTurnRunHash = Animator.StringToHash("u-turn run");
      public readonly static int jumpTurnHash = Animator.StringToHash("jumpturn");
      public readonly static int runStopHash = Animator.StringToHash("run stop");
      public readonly static int swimmingHash = Animator.StringToHash("swimming");
      public readonly static int uTurnAirHash = Animator.StringToHash("u-turn air");

      [Range(0, 1)]
      public FloatRange walkRunWeightBlend = new FloatRange(.25f, .75f);
      [Tooltip("The walk speed as authored in the walk animation clip.")]
      public float referenceWalkClipSpeed = 4;
      [Tooltip("The run speed as authored in the run animation clip.")]
      public float referenceRunClipSpeed = 8;

      ///speed range in pixel / seconds
      public Quaterpolate speedInterpolator;

      public float random
      {
        get
        {
          return animator.GetFloat(randomHash);
        }
        set
        {
          animator.SetFloat(randomHash, value);
        }
      }
      public float speed
      {
        get
        {
          return animator.GetFloat(speedHash);
        }
        private set
        {
          animator.SetFloat(speedHash, value);
        }
      }

      public Vector2 normalized2DSpeed
      {
        get
        {
          return new Vector2(animator.GetFloat(normalizedXSpeedHash), animator.GetFloat(normalizedYSpeedHash));
        }
        set
        {
          animator.SetFloat(normalizedXSpeedHash, value.x);
          animator.SetFloat(normalizedYSpeedHash, value.y);
        }
      }

      public float jumpBlendFactor
      {
        get
        {
          return animator.GetFloat(jumpBlendFactorXHash);
        }
        set
        {
          animator.SetFloat(jumpBlendFactorXHash, value);
        }
      }
      public bool onGround
      {
        get
        {
          return animator.GetBool(onGroundHash);
        }
        set
        {
          animator.SetBool(onGroundHash, value);
        }
      }
      public bool isJumping
      {
        get
        {
          return animator.GetBool(isJumpingHash);
        }
        set
        {
          animator.SetBool(isJumpingHash, value);
        }
      }
      public bool isInfiniteFalling
      {
        get
        {
          return animator.GetBool(infiniteFallingHash);
        }
        set
        {
          animator.SetBool(infiniteFallingHash, value);
        }
      }
      public float jumpAnimSpeed
      {
        get
        {
          return animator.GetFloat(jumpAnimSpeedHash);
        }
        set
        {
          animator.SetFloat(jumpAnimSpeedHash, value);
        }
      }

      /// <summary>
      /// Converts between world speed and the animator value through speedInterpolator. Example:
      /// input range 0..8 and output range 0..1 make a world speed of 4 write 0.5, which reads back
      /// as 4. Both directions clamp, so 12 is written as 1 and reads back as 8.
      /// </summary>
      public float actualSpeed
      {
        get
        {
          return speedInterpolator.inverseLerp(speed);
        }
        set
        {
          speed = speedInterpolator.lerp(value);
        }
      }

      /// <summary>
      /// Derives idle, walk and run weights plus clip playback rates from one world speed. Playback
      /// rate is speed divided by the clip's authored speed: at 4 with the default references, walk
      /// plays at 1 and run at 0.5.
      /// </summary>
      public void updateMoveParameters(float _actualSpeed)
      {
        FloatRange runSpeedRange = owner.states.idle.runSpeed;
        float targetWeightWhenRunning = runSpeedRange.inverseLerpClamped(_actualSpeed);
        float walkBlendFactor = walkRunWeightBlend.inverseLerpClamped(1.0f - targetWeightWhenRunning); //.2 * backgroundWeight + .65 walk, .15 * backgroundWeight + .85 * run
        float runBlendFactor = 1 - walkBlendFactor;

        //compute speed for the animation engine
        // the referenceWalkClipSpeed and referenceRunClipSpeed are the speeds as authored in the anim clips
        float animatorWalkSpeed = _actualSpeed / referenceWalkClipSpeed;
        float animatorRunSpeed = _actualSpeed / referenceRunClipSpeed;
        //when walking going back and forth on the controller, we smoothly go from idle to walking, idle has the smaller weight
        //this mode is specified by a minimum run speed value
        float idleWeight;
        // Below the minimum run speed, idle takes the share 1 - speed/min and walk and run are
        // scaled by the rest. Example: min 4, speed 1 gives idle 0.75, and walk and run share 0.25
        // between them; since run = 1 - walk before scaling, the three weights still sum to 1.
        // When min is 0, this branch is never taken for non-negative speeds.
        if (_actualSpeed < runSpeedRange.min)
        {
          idleWeight = 1 - (_actualSpeed / runSpeedRange.min);
          float invWeight = 1 - idleWeight;
          walkBlendFactor *= invWeight;
          runBlendFactor *= invWeight; // renormalize weight idle + walk + run = 1;
        }
        else
        {
          idleWeight = 0;
        }
        animator.SetFloat(idleWeightHash, idleWeight);
        animator.SetFloat(walkWeightHash, walkBlendFactor);
        animator.SetFloat(runWeightHash, runBlendFactor);
        animator.SetFloat(walkSpeedHash, animatorWalkSpeed);
        animator.SetFloat(runSpeedHash, animatorRunSpeed);
      }

      public void triggerClimbRibbon()
      {
        animator.SetTrigger(climbRibbonHash);
      }

      public void triggerClimbing(bool _quickGrab)
      {
        // The weight is written before the trigger so the transition the trigger starts reads the
        // intended value.
        animator.SetFloat(directClimbingWeightHash, _quickGrab ? 1 : 0);
        animator.SetTrigger(climbingHash);
      }

      public void triggerAnchor()
      {
        animator.SetTrigger(anchorHash);
      }

      public void triggerInsideGpe()
      {
        animator.SetTrigger(insideGpeHash);
      }

      /// <summary>
      /// The spirit power selects which bool is read or written. The setter touches only one of
      /// them, so if the power changes while sitting, the other flag keeps its old value until
      /// resetSitting clears both.
      /// </summary>
      public bool sitting
      {
        get
        {
          int hash = owner.hasPower(Power.Spirit) ? sittingSpiritHash : sittingHash;
          return animator.GetBool(hash);
        }
        set
        {
          if (owner.hasPower(Power.Spirit))
          {
            animator.SetBool(sittingSpiritHash, value);
          }
          else
          {
            animator.SetBool(sittingHash, value);
          }
        }
      }

      public void resetSitting()
      {
        animator.SetBool(sittingHash, false);
        animator.SetBool(sittingSpiritHash, false);
      }

      public void triggerSittingRandomEvent()
      {
        animator.SetTrigger(sittingRandomEventHash);
      }

      public void triggerInstantSit()
      {
        // Same power-based choice as sitting, applied to the instant sit trigger.
        animator.SetTrigger(owner.hasPower(Power.Spirit) ? instantSitSpiritHash : instantSitHash);
      }

      public void triggerYap()
      {
        animator.SetTrigger(yapHash);
      }

      public void triggerAdditiveRandomEvent()
      {
        animator.SetTrigger(additiveRandomEventHash);
      }

      public void triggerUTurn()
      {
        animator.SetTrigger(uTurnHash);
      }
      /// <summary>
      /// A Unity trigger stays set until a transition consumes it; resetting clears a pending
      /// u-turn that should no longer fire.
      /// </summary>
      public void resetTriggerUTurn()
      {
        animator.ResetTrigger(uTurnHash);
      }

      public void triggerUTurnRun()
      {
        animator.SetTrigger(uTurnRunHash);
      }
      public void resetTriggerUTurnRun()
      {
        animator.ResetTrigger(uTurnRunHash);
      }

      public void triggerLevitate()
      {
        animator.SetTrigger(levitateHash);
      }

      public bool cheating
      {
        get
        {
          return animator.GetBool(cheatingHash);
        }
        set
        {
          animator.SetBool(cheatingHash, value);
        }
      }

      public bool isInTransition(int _layerIndex = 0)
      {
        return animator.IsInTransition(_layerIndex);
      }

      /// <summary>
      /// Checks only the current state info of the layer, not the target state of an ongoing
      /// transition.
      /// </summary>
      public bool isInState(int _stateHash, int _layerIndex = 0)
      {
        var info = animator.GetCurrentAnimatorStateInfo(_layerIndex);
        return info.isName(_stateHash);
      }
    }
    [Serializable]
    public class Quaterpolate
    {
      /// <summary>
      /// Linear remap from [inputMin,inputMax] to [outputMin,outputMax]. Mathf.InverseLerp clamps
      /// to [0,1] and returns 0 when both ends are equal, so a degenerate input range always yields
      /// outputMin.
      /// </summary>
      public float inputMin;
      public float inputMax = 1;
      public float outputMin;
      public float outputMax = 1;

      public float lerp(float _input)
      {
        return Mathf.Lerp(outputMin, outputMax, Mathf.InverseLerp(inputMin, inputMax, _input));
      }

      /// <summary>
      /// Runs the same mapping backwards, with the same clamping.
      /// </summary>
      public float inverseLerp(float _output)
      {
        return Mathf.Lerp(inputMin, inputMax, Mathf.InverseLerp(outputMin, outputMax, _output));
      }
    }
    [Serializable]
    protected partial class StateFall : State
    {
      /// <summary>
      /// On landing, the rumble force is computed by considering the remaining fall range.
      /// This curve be indexed the normalized remain distance (0: no remain to fall, 1: will fall until death)
      /// </summary>
      public AnimationCurve landRumbleForce;
      /// <summary>
      /// Delay passed to the rumble request issued when the fall ends.
      /// </summary>
      public float rumbleDelay;
      //-- update from settings data
      [Header("Jump Key Times")]
      public int jumpAnimLeaveGroundFrame;
      public int jumpAnimStartBellFrame;
      public int jumpAnimBellApexFrame;
      public int jumpAnimPrepareLandingFrame;
      public int jumpAnimLandingFrame;
      public int jumpAnimFrameCount;
      float jumpAnimLeaveGroundTime;
      float jumpAnimStartBellTime;
      float jumpAnimBellApexTime;
      float jumpAnimPrepareLandingTime;
      float jumpAnimLandingTime;
      [Header("X speed influence for blend tree")]
      public AnimationCurve xSpeedInfluence;
      float highestPosReached;
      float currentAnimTime;
      float targetTime;
      bool syncCurrentTime;
      float groundProximity;
      float targetGroundProximity;
      bool landFeedbackPlayed;
      /// <summary>
      /// reset at the end of fall
      /// </summary>
      public Param param;
      Vector2 posEnteringState;
      Vector2 velocityEnteringState;
      /// <summary>
      /// Lets the jump-turn animation play at most once per fall; later turns use the generic air
      /// u-turn.
      /// </summary>
      bool airJumpTurnDone; //an u-turn was done while jumping
      float nonZeroInputElapsedTime;
      bool recupJumpDone;
      bool bounceInputOverrideDone;
      float elapsedTimeSinceJump;
      FixedUpdateData fixd;
      GrabEdgeResult grabResult;
      bool hasGrabed;
      bool hasMovedAwayFromCollision;
      Vector2 prevStartPos;


      /// <summary>
      /// Records entry position and velocity, then switches a ballistic bounce to its parametric
      /// form, which makes onStateFixedUpdate skip its own integration for that bounce. Leaving a
      /// ledge without jumping adds an impulse in the facing direction, clamped to the idle run
      /// speed. Example: vx 7, facing 1, impulse 3, max 8 gives 8.
      /// </summary>
      public override void onStateEnter()
      {
        base.onStateEnter();
        posEnteringState = transform2D.position;
        velocityEnteringState = owner.velocity;
        if (param.isBounce && param.bounceContext == PhysicsCurveContext.BallisticCurve)
        {
          param.bounceContext = PhysicsCurveContext.BallisticParametricCurve;
        }
        stick.unstick();
        // The custom multiplier in param takes precedence over the state's default for the whole
        // fall; exit restores 1.
        owner.gravityMultiplier = param.useCustomGravityMultiplier ? param.customGravityMultiplier : gravityMultiplier;
        if (!param.isJump && param.isLeavingLedge)
        {
          owner.velocity.x = Mathf.Clamp(owner.velocity.x + (owner.faceDirection * leaveLedgeImpulse), -states.idle.runSpeed.max, states.idle.runSpeed.max);
        }
        enterAnim();
        prevStartPos = owner.prevPos;
        posEnteringState = owner.transform2D.position;
        landFeedbackPlayed = false;
        hasGrabed = false;
        airJumpTurnDone = false;
        triggerRumble = true;
        // Starting height for the rumble distance computed on exit.
        highestPosReached = transform2D.position.y;
        // A first tick runs right away so the entry frame already moves. In fixed-update mode fixd
        // is flagged for reset and both ticks use fixedDeltaTime. This tick can itself change
        // state, which StateList's ordering supports.
        if (useFixedUpdate)
        {
          float fd = Time.fixedDeltaTime;
          fixd.reset = true;
          onStateFixedUpdate(fd);
          onStateUpdate(fd);
        }
        else
        {
          onStateUpdate(Time.deltaTime);
        }
      }

      /// <summary>
      /// Rumbles on landing from the height difference, then clears per-fall data so the next entry
      /// starts fresh. Example: highest y 10 and current y 4 give a fall distance of 6, which
      /// indexes landRumbleForce.
      /// </summary>
      public override void onStateExit()
      {
        base.onStateExit();
        //from game manager XLS spreadsheet, rumble can be devided in 3 levels : micro < 10px <= small < 45px < big
        float fallDistance = highestPosReached - transform2D.position.y;
        if (triggerRumble)
        {
          Manager.rumble.rumble(false, .1f, landRumbleForce.Evaluate(fallDistance), rumbleDelay);
        }
        // param is reset here, so callers must fill it again before each new entry into the fall
        // state.
        param.reset();
        bounceInputOverrideDone = false;
        owner.gravityMultiplier = 1;
        exitAnim();
        collisionEdge.clear();
        lastCollisionEdge.clear();
        nonZeroInputElapsedTime = 0;
        elapsedTimeSinceJump = 0;
      }

      /// <summary>
      /// The jump-turn clip plays only once per fall, only during a jump, and only within the first
      /// 0.25 s of the state or while still rising. It crossfades over 0.1 s on layer 0 and starts
      /// 0.2 s into the clip; any other case uses the air u-turn.
      /// </summary>
      public void onStartUTurn()
      {
        param.takeOffPhase = false;
        if (!airJumpTurnDone && param.isJump && (timeInState < .25f || owner.actualVelocity.y > 0))
        {
          animator.CrossFadeInFixedTime(AnimatorParameters.jumpTurnHash, .1f, 0, .2f);          
        }else{
          animator.CrossFadeInFixedTime(AnimatorParameters.uTurnAirHash, .1f);
        }
      }

      /// <summary>
      /// Returns to the jump loop at the apex key time, so the bell pose resumes after the turn,
      /// and marks the turn as done for this fall.
      /// </summary>
      public void onEndUTurn()
      {
        param.takeOffPhase = false;
        targetTime = jumpAnimBellApexTime;
        animator.CrossFadeInFixedTime(AnimatorParameters.jumpLoopHash, .2f, 0, jumpAnimBellApexTime);
        airJumpTurnDone = true;
      }

      /// <summary>
      /// Read on every access, so toggling the option takes effect on the next tick.
      /// </summary>
      bool useFixedUpdate
      {
        get
        {
            return AppOptions.updatePlayerOnFixedUpdate;
        }
      }

      public override void onStateFixedUpdate(float _dt)
      {
        base.onStateFixedUpdate(_dt);
        // A parametric bounce moves the player elsewhere, so fixed-step integration is skipped for
        // it; without the fixed-update option, this method moves nothing.
        if (param.isBounce && param.bounceContext == PhysicsCurveContext.BallisticParametricCurve)
        {
          return;
        }
        if (useFixedUpdate)
        {
          updatePositionAndVelocity(_dt);
        }
      }
    }
  }
}
