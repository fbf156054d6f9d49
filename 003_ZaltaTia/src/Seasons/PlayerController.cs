/*
 * Drives the player character. One Update pass records the previous position, reads the gamepad,
 * advances the state list held in states, derives the frame's actual velocity (both absolute and
 * relative to whatever fixture the player stands on), then runs animation, the season selector,
 * yap and wind checks, while FixedUpdate only forwards to the current state. Powers live in a
 * bitmask, and every change goes through setPowers, which keeps the previous mask so
 * onPowerChanged can react only to transitions by swapping puppet skins and spirit particles.
 * Awake initializes once and claims Manager.main.player, and Manager.main's post-launch callback
 * then reapplies powers and the spawn position from the launch data. Teleports reset the stick and
 * velocity history and choose sit, idle, swim or fall from a downward shape cast.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using InControl;
using Steamworks;
using Swing;
using ZaltaTia;
using Swing.Farseer;
using Swing.PatchAnimation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZaltaTia.Seasons {

	/// <summary>
	/// The main entity of the player
	/// layout: entity hierarchy is made of 3 levels
	/// - the Root, take orientation for the stick
	/// - the Visual, to which the position offset is set
	/// - the Puppet (graphics)
	/// </summary>
	public abstract partial class PlayerController : BaseMonoBehaviour<PlayerController>
		, IPlayerController
		, IEventListener<BounceQuery>
		, IEventListener<BounceEvent>
		, IEventListener<StuckOnPlatformEvent>
		, IEventListener<TravelRibbonEvent>
		, IEventListener<TwistReleaseSequenceEvent>
		, IEventListener<ZaltaTia.TeleportEvent>
		, IEventListener<RitualSteleEvent>
		, IEventListener<WindStim>
		, IEventListener<ClimbRibbonEvent>
		, IEventListener<GrantPowerEvent>
		, IEventListener<GardianGrantSeasonSequenceEvent>
		, IEventListener<GiveControlBackEvent>
		, IEventListener<StickingShapeEvent>
		, IEventListener<WindStoneTravelEvent>
		, IEventListener<AnchorEvent>
		, IEventListener<VortexGrabEvent>
		, IEventListener<EelExpulseEvent>
		, IEventListener<MeteorTravelEvent>
		, IEventListener<FogStim>
		, IEventListener<PuddleGrabRequest>
		, IEventListener<PuddleGrabEvent>
		, IAnimatorListener<PlayerAnimatorStateProxy>
	{
		// attachable data
		[Asset, Header("internal")]
		public SpiritController spiritPrefab;
		/// <summary>
		/// Ground contact: teleportTo unsticks and restickes through it, its onStick callback seeds
		/// fixturePrevPos, and computeActualVelocity reads its stuck edge's fixture.
		/// </summary>
		public StickOnShape stick;
		public PlayerAI ai;
		public FeedbackPlayer feedbackPlayer;
		public SeasonsOrb seasonsOrbPrefab;
		public GameMaterialSolver gameMaterialSolver;
		public PlayerCameraSubject subject;
		public AudioMicrophone microphone;
		public Phantom phantom;
		public PlayerDarkAreaReveal darkAreaReveal;
		public PuppetPartParticleSpawner spiritParticleSpawner;
		public QuestProgressEvaluator progressEvaluator;

		/// <summary>
		/// Number of times the microphone was requested to be muted
		/// </summary>
		private int muteMicrophoneRefCount = 0;

		/// <summary>
		/// Backing field for seasonOrb, created on first access rather than in init.
		/// </summary>
		private SeasonsOrb seasonOrbInstance;

		/// <summary>
		/// Holds every state and the current one, and init passes each state this controller
		/// through stateArray; assigning states.current is how every method here changes state.
		/// </summary>
		[SerializeField]
		private StateList states;
		/// <summary>
		/// Prevent calling System.Array.toArray at each access
		/// </summary>
		[NonSerialized]
		private State[] stateArray;
		/// <summary>
		/// init proceeds only from Preinit and moves to Initialized at once, so a second call
		/// returns immediately, and Update does nothing at all while this is SkipUpdate.
		/// </summary>
		private LifeCycleState lifeCycleState;
		/// <summary>
		/// A little cooldown so
		///  we dont display the season selector just after stopping a cheat code
		/// </summary>
		private float cheatCooldown = 0f;

		/// <summary>
		/// Non-null between expulseSpiritBegin and expulseSpiritEnd, which stops a second spirit
		/// being spawned.
		/// </summary>
		private SpiritController playerSpirit = null;

		// velocity regards physics (not the transform movement)
		// here, it's the total temp velocity (velocity = pastVelocity + frameVelocity)
		// used to compute actual velocity
		private Vector2 velocity = new Vector2();
		/// <summary>
		/// Set to the transform position at the start of each Update and to the target on teleport,
		/// so the delta measured after the states update covers only this frame's movement.
		/// </summary>
		private Vector2 prevPos = new Vector2();
		// Real player displacement (taking fixture moves into account)
		private Vector2 actualVelocity = new Vector2();
		// previous fixture position
		private Vector2 fixturePrevPos = new Vector2();

		/// <summary>
		/// Input disabled if > 0
		/// </summary>
		private int disableInputCount = 0;

		private JumpInfo[] jumpInfoCache;

		[NonSerialized]
		public bool isUTurning;
		[NonSerialized]
		public bool ignoreEndUturn;
		[NonSerialized]
		public Action onEndUTurn;

		private UTurnType uTurnType;

		// visual
		[Header("Visual")]
		public UnityEngine.Transform visual;
		public Puppet puppet;
		public CharacterShadow shadow;
		public PlayerTravelRibbonRenderer ribbon;
		public RenderObject ribbonFront;
		public RenderObject ribbonBack;

		// animator
		[Header("Animator")]
		public Animator animator;
		public AnimatorParameters parameters;
		private Transform animatorTransform;

		private Wind wind;
		private Boolean stuckInWind;

		private float nextRandomAnimEventTime = 0f;
		private float randomAnimEventTime = 0f;
		[Header("Random Additive Animations")]
		public float randomAdditiveAnimIntervalMin = 12f;
		public float randomAdditiveAnimIntervalMax = 120f;

		// fog
		private Transform currentFog;

		/// <summary>
		/// Set by triggerYap and consumed by checkYap, so a yap requested from script fires on the
		/// next Update where the current state allows yapping.
		/// </summary>
		private bool yapThisFrame
		{
			get;
			set;
		}

		/// <summary>
		/// Ignored outside play mode, so edit-time calls cannot leave a pending yap.
		/// </summary>
		public void triggerYap()
		{
			if (!Application.isPlaying)
				return;

			yapThisFrame = true;
		}

		public void setInactive()
		{
			states.current = states.unactive;
		}

		public bool isInactive()
		{
			return states.current == states.unactive;
		}

		/// <summary>
		/// Sitting counts as idle as well.
		/// </summary>
		public bool isIdle()
		{
			return states.current == states.idle || states.current == states.sit;
		}

		/// <summary>
		/// Registers the camera subject with no delay and snaps the camera with the teleport, then
		/// hands control back from the AI.
		/// </summary>
		public void initIdle(UnityEngine.Transform _spawnPoint)
		{
			Manager.camera.register(subject, true, 0f);
			teleportTo(_spawnPoint, true);
			ai.giveControlBack();
		}

		public void hideDuringFeedback(FeedbackController _feedback, float _delayHide)
		{
			StartCoroutine(hideDuringFeedbackCoroutine(_feedback, _delayHide));
		}

		/// <summary>
		/// The feedback starts at once and the player stays visible for _delayHide seconds, then
		/// the camera subject's movement is locked and the state becomes unactive.
		/// </summary>
		public IEnumerator hideDuringFeedbackCoroutine(FeedbackController _feedback, float _delayHide)
		{
			feedbackPlayer.play(_feedback);
			yield return Wait.forSeconds(_delayHide);
			subject.lockMove(true);
			setInactive();
		}

		/// <summary>
		/// Clearing every power leaves seasonPowerCount at 0, and checkSeasonSelector needs at
		/// least 2, so the selector cannot open, while the AI drives the player toward _targetPoint
		/// and the camera releases the subject over 1 second.
		/// </summary>
		public void domesticateBegin(UnityEngine.Transform _spawnPoint, UnityEngine.Transform _targetPoint)
		{
			teleportTo(_spawnPoint);
			setPowers(PowerMask.None); // do not show season selector in demo
			ai.giveControlBack();
			ai.beginControl(PlayerAI.Mode.Domesticate);
			ai.maxTargetPoint = _targetPoint;

			Manager.camera.unregister(subject, 1f);
		}

		public void domesticateIgnoreMoveEvent(bool _ignore)
		{
			ai.domesticateIgnoreMoveEvent(_ignore);
		}

		/// <summary>
		/// Re-registers the camera subject and lifts the AI target cap; the AI mode itself is left
		/// as it is.
		/// </summary>
		public void domesticateEnd()
		{
			Manager.camera.register(subject);
			ai.maxTargetPoint = null;
		}

		public void hackHideDuringCutsceneBegin(UnityEngine.Transform _hidePos)
		{
			this.setInactive();
		}

		public void hackHideDuringCutsceneEnd(UnityEngine.Transform _restorePos)
		{
			this.teleportTo(_restorePos);
		}

		/// <summary>
		/// Clears spawn point and checkpoint so they are not reused after the intro, and sets the
		/// AI's raw horizontal input to full right (1) while it holds control on trigger.
		/// </summary>
		public void onBeginGladeIntro(UnityEngine.Transform _spawnPoint)
		{
			this.teleportTo(_spawnPoint, true);
			Manager.main.clearSpawnPointAndCheckpoint();
			this.ai.beginControl(PlayerAI.Mode.ControlOnTrigger);
			this.ai.raw.inputs.leftX = 1f;
		}

		internal void possessRitualBegin()
		{
			states.current = states.possessionRitual;
		}
		/// <summary>
		/// Plays the possession feedback, ends AI control and restores the camera before returning
		/// to idle.
		/// </summary>
		internal void possessRitualEnd()
		{
			feedbackPlayer.stop(Feedback.bank.fox.highlight);
			feedbackPlayer.play(Feedback.bank.fox.ritualPossession);
			ai.endControl();
			Manager.camera.register(subject);
			states.current = states.idle;
		}

		internal void seasonRitualBegin(RitualStele _stele)
		{
			states.seasonRitual.seasonRitualBegin(_stele);
		}

		/// <summary>
		/// False whenever another state is current, so the season-ritual state's own flag is read
		/// only while that state runs.
		/// </summary>
		internal bool isReadyForSeasonRitual
		{
			get
			{
				if (states.current != states.seasonRitual)
					return false;

				return states.seasonRitual.isReadyForSeasonRitual;
			}
		}

		internal void seasonRitualEnd()
		{
			states.seasonRitual.seasonRitualEnd();
		}

		internal bool shouldDisplayBlackBand()
		{
			return ai.isInControl;
		}


		/// <summary>
		/// Fades puppet and shadow out over ribbonFadeDuration; hideDuringTravelRibbonEnd runs the
		/// reverse fade.
		/// </summary>
		internal void hideDuringTravelRibbonBegin()
		{
			StartCoroutine(fadePuppet(1f, 0f, ribbonFadeDuration));
		}
		internal void hideDuringTravelRibbonEnd()
		{
			StartCoroutine(fadePuppet(0f, 1f, ribbonFadeDuration));
		}

		/// <summary>
		/// Progress t is elapsed time over _duration, for example 0.25 s into 0.5 s gives t = 0.5,
		/// and it is passed with both end values to Math2d.inverseLerp each frame; the final
		/// setAlpha lands exactly on _to, and a zero duration skips the loop and sets _to
		/// immediately.
		/// </summary>
		IEnumerator fadePuppet(float _from, float _to, float _duration)
		{
			float startTime = Time.time;

			while (Time.time < startTime + _duration)
			{
				float t = (Time.time - startTime) / _duration;
				setAlpha(Math2d.inverseLerp(_from, _to, t));

				yield return null;
			}
			setAlpha(_to);
		}

		/// <summary>
		/// Puppet and shadow alpha always move together so the shadow never stays visible under a
		/// hidden puppet.
		/// </summary>
		void setAlpha(float _alpha)
		{
			puppet.color.a = _alpha;
			shadow.alphaMultiplier = _alpha;
		}

		public bool cheating
		{
			get
			{
				return states.current == states.cheat;
			}
		}

		public void requireSit()
		{
			states.current = states.sit;
		}

		/// <summary>
		/// Reference counted: each begin disables the microphone, and it comes back only when the
		/// count returns to zero, so two begins and one end keep it muted.
		/// </summary>
		public void muteMicrophoneBegin()
		{
			muteMicrophoneRefCount++;
			microphone.enabled = false;
		}

		public void muteMicrophoneEnd()
		{
			muteMicrophoneRefCount--;
			microphone.enabled = muteMicrophoneRefCount == 0;
		}

		public bool disableSeasonSelector
		{
			get; set;
		}


		#region - 2.0

		private SeasonsOrb seasonOrb
		{
			get
			{
				// Parented to the player and placed at the visual's local offset, or at the origin
				// when there is no visual.
				if (!seasonOrbInstance)
					seasonOrbInstance = instantiate(seasonsOrbPrefab, (_instance) =>
					{
						_instance.transform.parent = this.transform;
						_instance.transform.localPosition = this.visual ? this.visual.localPosition : Vector3.zero;
					});
				return seasonOrbInstance;
			}
		}

		/// <summary>
		/// Starts the front and back eye feedbacks, or stops both with the extra false argument.
		/// </summary>
		public void eyesSpirit(bool _spiritEye)
		{
			if (_spiritEye)
			{
				feedbackPlayer.play(Feedback.bank.fox.eyeFront);
				feedbackPlayer.play(Feedback.bank.fox.eyeBack);
			}
			else
			{
				feedbackPlayer.stop(Feedback.bank.fox.eyeFront, false);
				feedbackPlayer.stop(Feedback.bank.fox.eyeBack, false);
			}
		}

		/// <summary>
		/// The powers the player has with him
		/// </summary>
		public PowerMask powers
		{
			get;
			private set;
		}

		private PowerMask powersPrev
		{
			get;
			set;
		}

		public void resetEffects()
		{
			if (hasPower(Power.Spirit) && spiritParticleSpawner)
				spiritParticleSpawner.reset();
		}

		/// <summary>
		/// Check if we have a power
		/// </summary>
		/// <param name="_power"></param>
		/// <returns></returns>
		public bool hasPower(Power _power)
		{
			// Builds a single bit from the power index, so a power value of 2 tests mask 4, and
			// checks it with hasAnyFlag.
			return Swing.BitMaskUtility.hasAnyFlag((int)powers, 1 << (int)_power);
		}

		private bool hasPowerPrev(Power _power)
		{
			return Swing.BitMaskUtility.hasAnyFlag((int)powersPrev, 1 << (int)_power);
		}

		/// <summary>
		/// Check if we have some powers
		/// </summary>
		/// <param name="_powers"></param>
		/// <returns></returns>
		public bool hasPowers(PowerMask _powers)
		{
			// Uses hasFlag with the whole mask, unlike the single-bit hasAnyFlag test in hasPower.
			return Swing.BitMaskUtility.hasFlag((int)powers, (int)_powers);
		}

		/// <summary>
		/// Add a power (if we don't have it already)
		/// </summary>
		/// <param name="_power"></param>
		public void addPower(Power _power)
		{
			setPowers((PowerMask)Swing.BitMaskUtility.setFlag((int)powers, 1 << (int)_power));
		}

		/// <summary>
		/// Add some powers (if we don't have it already)
		/// </summary>
		/// <param name="_powers"></param>
		public void addPowers(PowerMask _powers)
		{
			setPowers((PowerMask)Swing.BitMaskUtility.setFlag((int)powers, (int)_powers));
		}

		public void removePower(Power _power)
		{
			setPowers((PowerMask)Swing.BitMaskUtility.unsetFlag((int)powers, 1 << (int)_power));
		}

		public void removePowers(PowerMask _powers)
		{
			setPowers((PowerMask)Swing.BitMaskUtility.unsetFlag((int)powers, (int)_powers));
		}

		public void setPower(Power _power, bool _value)
		{
			if (_value)
			{
				// this power was affected
				addPower(_power);
			}
			else
			{
				removePower(_power);
			}
		}

		public void setPowers(PowerMask _powers, bool _value)
		{
			if (_value)
			{
				addPowers(_powers);
			}
			else
			{
				removePowers(_powers);
			}
		}

		/// <summary>
		/// Returns early on an unchanged mask, so powersPrev always holds the last different mask
		/// and onPowerChanged runs only on real changes.
		/// </summary>
		public void setPowers(PowerMask _powers)
		{
			if (powers == _powers)
				return;

			powersPrev = powers;
			powers = _powers;

			onPowerChanged();
		}


		/// <summary>
		/// The quest flag and eye feedback follow the current receptacle bit on every change; skins
		/// switch only where a bit differs from powersPrev, with Spirit choosing the "spirit" skin
		/// and, when it is removed, the receptacle bit choosing between resetSkin and "wild".
		/// </summary>
		void onPowerChanged()
		{
			bool isSpiritReceptacle = hasPower(Power.SpiritReceptacle);

			//Tuto
			GameSave.current.setCompleted(Quest.FoxSpiritReceptacle, -1, isSpiritReceptacle);

			eyesSpirit(isSpiritReceptacle);

			if (hasPower(Power.SpiritReceptacle) != hasPowerPrev(Power.SpiritReceptacle))
			{
				if (hasPower(Power.SpiritReceptacle))
				{
					puppet.resetSkin();
				}
				else
				{
					puppet.setSkin("wild");
				}
			}

			if (hasPower(Power.Spirit) != hasPowerPrev(Power.Spirit))
			{
				if (hasPower(Power.Spirit))
				{
					puppet.setSkin("spirit");
					spiritParticleSpawner.play();
				}
				else
				{
					if (hasPower(Power.SpiritReceptacle))
						puppet.resetSkin();
					else
						puppet.setSkin("wild");

					spiritParticleSpawner.stop();
				}
				// A change of the Spirit bit pulls the player out of sit into idle and resets the
				// sitting animator parameter.
				if (states.current == states.sit)
				{
					states.current = states.idle;
					this.parameters.resetSitting();
				}
			}
		}

		public bool hasSeasonPower(Season _season)
		{
			// Casts the Season value directly to Power, so a season's enum value is used as its
			// power bit index.
			return hasPower((Power)_season);
		}

		public bool hasSeasonPowers(SeasonMask _seasons)
		{
			return hasPowers((PowerMask)_seasons);
		}

		public void addSeasonPower(Season _season)
		{
			addPower((Power)_season);
		}

		public void addSeasonPowers(SeasonMask _seasons)
		{
			addPowers((PowerMask)_seasons);
		}

		public void removeSeasonPower(Season _season)
		{
			removePower((Power)_season);
		}

		public void removeSeasonPowers(SeasonMask _seasons)
		{
			removePowers((PowerMask)_seasons);
		}

		public void setSeasonPower(Season _season, bool _value)
		{
			setPower((Power)_season, _value);
		}

		public void setSeasonPowers(SeasonMask _seasons, bool _value)
		{
			setPowers((PowerMask)_seasons, _value);
		}

		public bool hasAnySeasonPower
		{
			get
			{
				// Tests the four lowest bits of the power mask (15 is binary 1111).
				return Swing.BitMaskUtility.hasAnyFlag((int)powers, 15);
			}
		}

		public int seasonPowerCount
		{
			get
			{
				// Counts the four season powers one by one; checkSeasonSelector opens the selector
				// only when this is above 1.
				int res = 0;
				if (hasSeasonPower(Season.Autumn))
					res++;
				if (hasSeasonPower(Season.Spring))
					res++;
				if (hasSeasonPower(Season.Summer))
					res++;
				if (hasSeasonPower(Season.Winter))
					res++;
				return res;
			}
		}

		public SeasonMask powersToSeasons
		{
			get
			{
				// Starts from an empty mask and sets one SeasonMask flag per season power held.
				SeasonMask res = 0;
				if (hasSeasonPower(Season.Autumn))
					res = res.setFlag(Season.Autumn);
				if (hasSeasonPower(Season.Spring))
					res = res.setFlag(Season.Spring);
				if (hasSeasonPower(Season.Summer))
					res = res.setFlag(Season.Summer);
				if (hasSeasonPower(Season.Winter))
					res = res.setFlag(Season.Winter);
				return res;
			}
		}

		#endregion

		#region - Stuff related to elements

		// stick specific

		public static bool supportCheat
		{
			get; set;
		}

		public static bool supportSuperCheat
		{
			get
			{
				// Needs supportCheat and Y, B and D-pad right held together on the currently
				// active device.
				InputDevice device = InputManager.ActiveDevice;
				return supportCheat && device.buttonY && device.buttonB && device.DPad.Right;
			}
		}

		public bool stuckOnPlatform
		{
			get
			{
				// True only while idle and the idle state reports being stuck on a platform.
				return states.current == states.idle && states.idle.stuckOnPlatform;
			}
		}

		#endregion

		#region Lifecycle

		protected override sealed void Awake()
		{
			// Sealed so derived classes cannot skip init.
			this.dummy_Awake();

			init();
		}

		protected override sealed void OnDestroy()
		{
			this.dummy_OnDestroy();

			onDestroy();

			// Clears the global player reference only when it points at this instance, so
			// destroying a duplicate leaves the registered player in place.
			if (Manager.main.player && Manager.main.player == this)
				Manager.main.player = null;
		}

		void init()
		{
			if (lifeCycleState != LifeCycleState.Preinit)
			{
				return;
			}
			lifeCycleState = LifeCycleState.Initialized;

			// A second controller returns here after being marked Initialized, so it never sets up
			// physics, states or callbacks and never retries.
			if (Manager.main.player && Manager.main.player != this)
				return;

			Manager.main.player = this;

			// The physics parameters come from serialized state tuning and need no state init, so
			// they are set up before initStates.
			initPhysicsUtilityParams();
			gamepad.owner = this;
			initTransform();
			initAnimator();

			forceFacingRight(startFacingRight);

			// Powers are applied before states are initialized and again after launch in
			// onPostLaunch.
			initPowers();

			initStates();

			stick.onStick += onStick;

			// In a debug scene the player is teleported onto the ground at its current position;
			// otherwise it stays unactive until something places it.
			bool doInactive = Manager.main.isDebugScene;
			if (doInactive)
				this.teleportTo(transform.position, null, true, true);
			else
				setInactive();

			phantom.isBullet = true;

			// Unsubscribed in onDestroy.
			Manager.main.onPostLaunch += onPostLaunch;
		}

		/// <summary>
		/// Warning: update it whenever we modify physical params on this script !
		/// </summary>
		void initPhysicsUtilityParams()
		{
			// Copies fall and idle tuning into a struct handed to PhysicsUtility.setPlayerParams.
			PhysicsPlayerParams _physicsParams;
			_physicsParams.gravityMultiplier = states.fall.gravityMultiplier;
			_physicsParams.pressJumpAcceleration = states.fall.pressJumpAcceleration;
			_physicsParams.pressJumpMaxDuration = states.fall.pressJumpMaxDuration;
			_physicsParams.airAcceleration = states.fall.airAcceleration;
			_physicsParams.airControlDelay = states.fall.airControlDelay;
			_physicsParams.jumpSpeed = states.idle.jumpSpeed;
			_physicsParams.runSpeed = states.idle.runSpeed;

			PhysicsUtility.setPlayerParams(_physicsParams);
		}

		void onDestroy()
		{
			Manager.main.onPostLaunch -= onPostLaunch;
		}

		/// <summary>
		/// Launch data is read again here, so powers and spawn position follow the launch that just
		/// happened.
		/// </summary>
		void onPostLaunch(GameLaunchData _launchData)
		{
			initPowers();
			initSpawnPoint();
		}

		void initStates()
		{
			// Only the states listed here get init(this); a state missing from this array is never
			// initialized.
			stateArray = new State[] {
				states.idle,
				states.fall,
				states.infiniteFall,
				states.bounce,
				states.slide,
				states.sit,
				states.travelRibbon,
				states.travelWindStone,
				states.travelMeteor,
				states.teleport,
				states.seasonRitual,
				states.possessionRitual,
				states.seasonChange,
				states.swim,
				states.grab,
				states.climb,
				states.gardianGrantSeason,
				states.anchor,
				states.insideVortex,
				states.eelExpulse,
				states.unactive,
				states.twistRelease,
				states.travelPuddle,
				states.cheat,
			};

			for (int i = 0; i < stateArray.Length; i++)
			{
				stateArray[i].init(this);
			}
		}

		void initPowers()
		{
			// The local mask shadows the powers property; SpiritReceptacle is always granted,
			// Spirit only when launch data asks, and the available seasons are cast straight into
			// power bits before one setPowers call.
			PowerMask powers = PowerMask.None;
			powers |= PowerMask.SpiritReceptacle;

			GameLaunchData d = Manager.main.launchData;
			if (d.playerIsSpirit)
				powers |= PowerMask.Spirit;

			powers |= (PowerMask)d.availableSeasons;
			setPowers(powers);
		}

		void initSpawnPoint()
		{
			GameLaunchData d = Manager.main.launchData;

			// If an AI has taken control: do not spawn at vanilla position in the domestication region
			bool doneSpawn = ai.isInControl;

			if (!doneSpawn && d.checkpointId != -1)
			{
				Checkpoint pt = CheckpointManager.getCheckpoint(d.checkpointId, d.checkpointRegion);
				if (pt != null)
				{
					this.teleportTo(pt.position, null, d.checkpointSpawnRight, true);
					doneSpawn = true;
				}
			}

			if (!doneSpawn && d.playerSpawnPos.HasValue)
				this.teleportTo(d.playerSpawnPos.Value, null, d.playerSpawnRight, true);

			Season tutorialSeason;
			// A pending spirit tutorial is restored instead of the hub cutscene check.
			if (GameSave.current.spiritTutorialShouldBeInProgress(out tutorialSeason))
			{
				Manager.gameplay.global.restoreSpiritTutorial(tutorialSeason);
			}
			else
			{
				HubGameplayArea hub = Manager.gameplay.hub;
				if (hub)
					hub.checkRestoreCutscene();
			}
		}

		public void teleportTo(UnityEngine.Transform _spawnPoint, bool _teleportCamera = false, bool _tryStick = true, float _tryStickCastDist = 20f, bool _sit = true, bool _fallIfNoStick = true)
		{
			// Depth is flattened to 0, and the player faces right when the spawn point's right
			// axis has a positive x component.
			Vector3 pos = _spawnPoint.position.z(0f);
			bool faceRight = Vector3.Dot(_spawnPoint.right, Vector3.right) > 0f;

			teleportTo(pos, null, faceRight, _teleportCamera, _tryStick, _tryStickCastDist, _sit);
		}

		public void teleportTo(Vector3 _targetPos, Vector2? _targetUp = null, bool? _faceRight = true, bool _teleportCamera = false, bool _tryStick = true, float _tryStickCastDist = 20f, bool _sit = true, bool _fallIfNoTryStick = true)
		{
			if (Application.isPlaying)
			{
				// Unsticking and resetting prevPos and the velocity fields keep the teleport jump
				// from being read as movement by the next computeActualVelocity.
				this.stick.unstick();
				this.prevPos = _targetPos;
				this.velocity = Vector2.zero;
				this.actualVelocity = Vector2.zero;
				this.actualSpeed = 0f;
			}

			// teleport
			this.transform.position = _targetPos;
			// With no target up the player is set upright on the world up axis.
			this.transform.up = _targetUp == null ? Vector2.up : _targetUp.Value;

			if (_faceRight != null)
				forceFacingRight(_faceRight.Value);

			if (_tryStick)
			{
				Vector2 posTwoD = _targetPos;
				// Shape cast to find if there is a ground under it
				ShapeCastResult floorStickResult = this.stick.shapeCastEdge(posTwoD, posTwoD - new Vector2(0f, _tryStickCastDist), Stick.EdgeType.Floor, false);
				if (floorStickResult.success)
				{
					this.stick.stick(floorStickResult);
					this.stick.updateTransform(false);

					// Water contact gives swim; solid ground gives sit with an instant sit
					// trigger, or idle when _sit is false; a missed cast gives fall.
					if (isStickingOnWater)
					{
						states.current = states.swim;
					}
					else
					{
						if (_sit)
						{
							parameters.triggerInstantSit();
							states.current = states.sit;
						}
						else
						{
							states.current = states.idle;
						}
					}
				}
				else
				{
					states.current = states.fall;
				}
			}
			else if (Application.isPlaying)
			{
				// Without a stick attempt the state changes only in play mode, and only to fall
				// when _fallIfNoTryStick is set.
				if (_fallIfNoTryStick)
					states.current = states.fall;
			}

			if (_teleportCamera)
				subject.onTeleport();
		}

		#endregion

		#region Update

		protected override void Update()
		{
			this.dummy_Update();

			// Frozen time and SkipUpdate skip the whole frame, prevPos included, so the next
			// velocity spans from the last updated frame.
			if (Manager.main.isTimeFrozen)
				return;

			if (lifeCycleState == LifeCycleState.SkipUpdate)
				return;

			prevPos = transform.position;

			checkCheatcodeAndFly();
			float dt = Time.deltaTime;

			// Input is read before states.update so states act on this frame's stick value, and
			// actual velocity is measured after the states have moved the player.
			updateInput();

			states.update(dt);

			updateActualVelocity(dt);

			updateRandomEvents();
			updateAnimator(dt);
			checkSeasonSelector();
			checkYap();
			checkStuckInWind();
		}

		void checkCheatcodeAndFly()
		{
			// Completing the fly sequence enables cheats for good and plays a yap feedback.
			if (InputManager.inGameActions.checkCheatcodeSequenceFly())
			{
				supportCheat = true;
				feedbackPlayer.play(Feedback.bank.fox.yapAtADistance);
			}

			if (InputManager.inGameActions.cheatCodeFlyDone)
			{
				states.cheat.checkCheat();
			}
		}

		public void updateOffset(float _targetOffset, float _targetSpeed)
		{
			// Eases only the visual's local y toward _targetOffset at _targetSpeed and does
			// nothing once it is approximately reached.
			Vector3 pos = visual.transform.localPosition;
			if (pos.y.approx(_targetOffset))
				return;

			pos.y = Math2d.interpolateTo(pos.y, _targetOffset, Time.deltaTime, _targetSpeed);
			visual.transform.localPosition = pos;
		}

		protected override void FixedUpdate()
		{
			this.dummy_FixedUpdate();

			// Read inside FixedUpdate, Unity returns the fixed timestep here.
			float dt = Time.deltaTime;

			states.current.onStateFixedUpdate(dt);
		}

		#endregion

		#region - Inputs

		/// <summary>
		/// [-1, 1] input retrieve from gamepad class
		/// </summary>
		public float rawInput
		{
			get; private set;
		}

		/// <summary>
		/// [-1, 1] factor to be applied to velocity
		/// </summary>
		public float inputFactor
		{
			get;
			private set;
		}

		/// <summary>
		/// None: No input
		/// Right: To the right
		/// Left: To the left
		/// </summary>
		[Serializable]
		public enum InputDir
		{
			None = 0,
			Left = 1,
			Right = 2
		}

		public InputDir inputDir
		{
			get; private set;
		}

		void updateInput()
		{
			// Routes in-game actions to this gamepad's device before anything reads them.
			InputManager.inGameActions.Device = gamepad.raw;

			rawInput = gamepad.leftStickX;

			// The stick magnitude is remapped from [minGamepadInput, maxGamepadInput] to [0, 1]
			// and the sign is restored, so left and right get the same response curve.
			inputFactor = Mathf.Sign(rawInput) * Math2d.homotheticTransform(minGamepadInput, maxGamepadInput, 0f, 1f, Mathf.Abs(rawInput));

			// Any non-zero factor gives a direction; only exactly zero gives None.
			if (Mathf.Abs(inputFactor) > 0f)
			{
				inputDir = inputFactor > 0f ? InputDir.Right : InputDir.Left;
			}
			else
			{
				inputDir = InputDir.None;
			}
		}

		void checkSeasonSelector()
		{
			// Let a chance to the states to ignore this
			if (states.current != null && !states.current.canOpenSeasonSelector())
				return;

			// While cheating or holding the cheat input the cooldown stays at 0.5 s, and
			// afterwards it counts down each frame, so the selector stays blocked for half a
			// second after a cheat ends.
			if (supportCheat)
			{
				if (cheating || gamepad.cheat)
				{
					cheatCooldown = .5f;
					return;
				}
				if (cheatCooldown > 0)
				{
					cheatCooldown -= Time.deltaTime;
					return;
				}
			}

			// Checked in this order: button pressed, not already changing season, no AI control,
			// at least two season powers, not stuck on a platform, not U-turning, not disabled,
			// not in region E2 or E3, and the season-change state can be entered.
			if (!gamepad.openSeasonSelector)
				return;

			if (states.current == states.seasonChange)
				return;

			// Demo
			if (ai.isInControl)
				return;

			if (seasonPowerCount <= 1)
				return;

			if (stuckOnPlatform)
				return;

			if (isUTurning)
				return;

			if (disableSeasonSelector)
				return;

			if (Manager.main.playerRegion != null)
			{
				if (Manager.main.playerRegion.id == RegionId.E2 || Manager.main.playerRegion.id == RegionId.E3)
				{
					return;
				}
			}

			if (!states.seasonChange.canEnter)
				return;

			// Records where the change started and how it was opened before switching, since the
			// season-change state reads these values.
			states.seasonChange.param.comingFromWater = (states.current == states.swim);
			states.seasonChange.param.comingFromGround = (states.current == states.idle);
			states.seasonChange.param.openWithRightStick = gamepad.rightStickOpensSelector;
			states.current = states.seasonChange;
		}

		void checkYap()
		{
			// When the state forbids yapping this returns before clearing yapThisFrame, so a
			// scripted yap stays pending and the cheat yap is skipped too.
			if (states.current == null || !states.current.canYap())
				return;

			if (gamepad.yap.WasPressed || yapThisFrame)
			{
				yapThisFrame = false;

				parameters.triggerYap();
				Manager.platform.incrementHeroStat(HeroStat.Yap);
			}

			debugCheatYap();
		}

		void debugCheatYap()
		{
			if (!supportCheat)
				return;

			if (gamepad.yapCheat.WasPressed)
			{
				feedbackPlayer.play(Feedback.bank.cheat.yap);
			}
		}

		#endregion

		#region Spirit Expulsion

		void expulseSpiritBegin()
		{
			// If we don't have the power: don't do it
			if (!hasPower(Power.SpiritReceptacle))
				return;

			// Avoid spirit spam creation
			if (playerSpirit)
				return;

			ai.beginControl(PlayerAI.Mode.ExpulseSpirit);

			// The spirit shares the player's parent, starts idle, can only possess the fox, and
			// spawns 3.5 units to the side the player faces.
			playerSpirit = instantiate(spiritPrefab, (_spirit) =>
			{
				_spirit.transform.parent = transform.parent;
				_spirit.startMode = SpiritController.StartMode.Idle;
				_spirit.powers = SpiritController.PowerMask.PossessFox;

				// position where spirit spawns
				_spirit.transform.position2d(transform2D.position + new Vector2(isFacingRight ? 3.5f : -3.5f, 0));
			});
		}

		void expulseSpiritEnd()
		{
			// Without a spawned spirit this returns before ending AI control, so unmatched calls
			// change nothing.
			if (!playerSpirit)
				return;

			ai.endControl();
			Manager.camera.register(subject);

			// So he probably enters inside relationship, as a possessable entity
			// and he repositions the fox at his level
			EnterPlayerEvent evt = new EnterPlayerEvent();
			evt.sender = this;
			playerSpirit.gameObject.sendEvent(evt);

			playerSpirit = null;
		}

		#endregion

		#region Transform

		/// <summary>
		/// Hides Component.transform with a cached value that initTransform fills once; it reads
		/// null until init has run.
		/// </summary>
		public new Transform transform
		{
			get;
			private set;
		}

		void initTransform()
		{
			if (!transform)
				transform = base.transform;

			transform2D.init(transform);
		}

		/// <summary>
		/// Summ of entity world gravity + height gravtiy
		/// </summary>
		Vector2 gravity
		{
			get
			{
				// World gravity, possibly reoriented, scaled by gravityMultiplier.
				return worldGravityOriented * gravityMultiplier;
			}
		}

		/// <summary>
		/// In the up direction
		/// </summary>
		public Vector2 upGravity
		{
			get
			{
				return worldGravityUpOriented;
			}
		}

		/// <summary>
		/// perpendicular to up gravity
		/// </summary>
		public Vector2 forwardGravity
		{
			get
			{
				// Perpendicular to up gravity, choosing its side from the facing so it points
				// ahead of the player.
				return isFacingRight ? upGravity.inversePerpendicular() : upGravity.perpendicular();
			}
		}

		public void setGravityWorldAngle(Angle _angle)
		{
			// Rotates both the world gravity vector and its up vector by the same angle so they
			// stay opposite.
			worldGravityOriented = PhysicsUtility.worldGravity.rotate(_angle);
			worldGravityUpOriented = worldGravityUp.rotate(_angle);
		}

		public void setGravityWorldFromDir(Vector2 _dir)
		{
			// Gravity strength is the world gravity magnitude times the length of _dir, so a unit
			// vector keeps the normal strength, and up is simply -_dir.
			worldGravityOriented = _dir * PhysicsUtility.worldGravity.magnitude;
			worldGravityUpOriented = -_dir;
		}

		/// <summary>
		/// Returns actual forward: after uturns,
		/// transform2D.right changes (but not forward --> this one is updated when an animation changes states)
		/// </summary>
		Vector2 forward
		{
			get
			{
				// Facing left and U-turning each negate x, so both together leave
				// transform2D.right unchanged.
				Vector2 f = transform2D.right;

				// flip facing
				if (!isFacingRight)
					f.x *= -1f;

				// uturn
				if (isUTurning)
					f.x *= -1f;

				return f;
			}
		}

		#endregion

		#region - Physic Utililies

		/// <summary>
		/// The current actual velocity (displacement between this frame and the previous one), taking fixture delta position into account
		/// </summary>
		public Vector2 fixtureRelativeActualVelocity
		{
			get; private set;
		}

		public Vector2 fixtureDelta
		{
			get; private set;
		}

		public Vector2 fixtureVelocity
		{
			get; private set;
		}

		/// <summary>
		/// The magnitude of the actual velocity (taking stick relative velocity into account)
		/// </summary>
		public float actualSpeed
		{
			get; private set;
		}

		void updateActualVelocity(float _dt)
		{
			actualVelocity = computeActualVelocity(_dt);
			// actualSpeed is always the magnitude of the velocity just computed.
			actualSpeed = actualVelocity.magnitude;
		}

		/// <summary>
		/// The player velocity taking stick relative velocity into account
		/// </summary>
		/// <param name="_dt"></param>
		/// <returns></returns>
		Vector2 computeActualVelocity(float _dt)
		{
			// Fixture motion is tracked while stuck, or during a season change that moves relative
			// to a fixture; otherwise the fixture delta stays zero and both velocities are equal.
			fixtureDelta = Vector2.zero;

			if (stick.isSticked)
			{
				Vector2 f = stick.stickEdge.fixture.owner.transform.position;
				fixtureDelta = f - fixturePrevPos;
				fixturePrevPos = stick.stickEdge.fixture.owner.transform.position;
			}

			else if (states.current == states.seasonChange && states.seasonChange.moveRelativeToFixture != null)
			{
				Fixture fixture = states.seasonChange.moveRelativeToFixture;
				Vector2 f = fixture.owner.transform.position;
				fixtureDelta = f - fixturePrevPos;
				fixturePrevPos = fixture.owner.transform.position;
			}

			Vector2 pos = transform.position;
			Vector2 delta = pos - prevPos;
			// Example: prevPos (0,0), position (1,0), platform moved (0.5,0), dt 0.02 gives a
			// returned velocity of (50,0), a fixture-relative velocity of (25,0) and a fixture
			// velocity of (25,0).
			Vector2 velocity = delta - fixtureDelta;
			fixtureRelativeActualVelocity = velocity / _dt;
			fixtureVelocity = fixtureDelta / _dt;

			return delta / _dt;
		}

		#endregion

		#region - Misc

		void onStick(StickEvent.State _state, Fixture _fixture)
		{
			if (_state == StickEvent.State.BeginStick)
			{
				Manager.main.setPlayerPage(_fixture.owner.gameObject.scene);
				// Seeding the fixture's previous position here keeps the first stuck frame from
				// measuring against an older position.
				fixturePrevPos = _fixture.owner.transform.position;
			}
		}

		public bool isYapPressed()
		{
			// Reads the yap button directly, ignoring the current state's canYap check.
			return this.gamepad.yap.WasPressed;
		}

		bool inputDisabled
		{
			get
			{
				// A counter rather than a flag, so nested begin and end pairs keep input disabled
				// until every begin has been matched.
				return disableInputCount > 0;
			}
		}

		public void beginDisableInput()
		{
			++disableInputCount;
		}

		public void endDisableInput()
		{
			--disableInputCount;
			// Asserts when an end call arrives without a matching begin.
			DebugExt.Assert(disableInputCount >= 0, "non symetric endDisableInput call!");
		}
		#endregion
	}
}
