/*
 * Drives one crawler creature: a MonoBehaviour that runs a state machine of nested State objects
 * (StateList), advanced once per frame from Update, next to a separate body state (idle, ready to
 * explode, explode) tied to animator triggers and to a powers bitmask. Gameplay events arrive
 * through the IEventListener implementations, which either switch the current state or forward the
 * event to one state object. Most handlers call checkStart first, so an event that arrives before
 * Start still finds powers, the first state and the body state set up. Animator state proxies call
 * onAnimatorStateEnter and onAnimatorStateExit, which clear the waiting flags that the fly and
 * dash states poll to follow their clips. State, body state and position are written to a
 * persistent archive every frame and read back once in checkStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.Json;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using Swing.Geometry;
using Swing.PatchAnimation;
using UnityEngine;
using UnityEngine.Serialization;
using Swing;
using EdgeType = Swing.Farseer.Stick.EdgeType;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using BitMaskUtility = Swing.BitMaskUtility;

namespace ZaltaTia.Seasons
{
    using Ribbon = Swing.Geometry.Ribbon;

    /// <summary>
    /// Abstract base for crawlers. Every enabled instance sits in the static crawlers list, which
    /// the idle state scans so that crawlers can avoid one another and help each other flee.
    /// </summary>
    public abstract class CrawlerController : BaseMonoBehaviour
        , IEventListener<FullscreenYapStim>
        , IEventListener<WaterBuoyancyStim>
        , IEventListener<CompostEvent>
        , IEventListener<GeyserInitEvent>
        , IEventListener<CrawlerTeleportEvent>
        , IEventListener<CrawlerTeasePlayerEvent>
        , IEventListener<CrawlerMoveInFrontOfPlayerEvent>
        , IEventListener<CrawlerKeepMovingEvent>
        , IEventListener<CrawlerConsumeEvent>
        , IEventListener<CrawlerInGroundSpawnerEvent>
        , IEventListener<CrawlerGoOutsideGroundSpawnerEvent>
        , IEventListener<FogBlockEvent>
        , IEventListener<WindStim>
        , IEventListener<JumpOnTrunkEvent>
        , IEventListener<PuddleGrabRequest>
        , IEventListener<PuddleGrabEvent>
        , IArchiveClient
        , IActivableGpe
    {
        /// <summary>
        /// When true, the end of a full-screen yap no longer calls tryExplode directly. The
        /// explosion then only happens through IActivableGpe.onActivation, and queryActivation
        /// discards the crawler while this is false.
        /// </summary>
        public bool useActivableGpe = false;
        /// <summary>
        /// Checked first in checkStart. If it matches the current save strictly, skipAction picks
        /// the first state and the rest of startup is skipped, including the archive restore and
        /// the initial body state.
        /// </summary>
        public QuestProgressEvaluator skipEvaluator;
        public SkipAction skipAction;

        /// <summary>
        /// Only Invisible exists, and checkStart maps it to the invisible state.
        /// </summary>
        public enum SkipAction
        {
            Invisible,
        }

        /// <summary>
        /// Holds the persistent ArchiveData. It is exposed to the save system only through the
        /// explicit IArchiveClient implementation on the next line.
        /// </summary>
        private readonly Archive archive = new Archive();
        BaseArchive IArchiveClient.archive { get { return archive; } }

        /// <summary>
        /// Called from Update every frame, from goToBodyState on every body change and from the
        /// egg-born state on entry, so the archive always matches the latest state.
        /// </summary>
        private void writeArchive()
        {
            // Consumed, invisible and seedCompost count as Dead. On reload, checkStart puts a Dead
            // crawler straight into the invisible state instead of sticking it to the ground.
            this.archive.persistent.state = this.states.current == this.states.consumed || this.states.current == this.states.invisible || this.states.current == this.states.seedCompost
                ? ArchiveState.Dead
                : ArchiveState.Idle;

            this.archive.persistent.bodyState = this.bodyState;
            this.archive.persistent.position = this.transform.position;
        }
        
        /// <summary>
        /// Updated only by updateFacing, from the measured velocity rather than from any input.
        /// </summary>
        public bool isFacingRight = true;
        /// <summary>
        /// Bound to this transform in Awake. States move the crawler by writing
        /// transform2D.position and transform2D.up.
        /// </summary>
        public PlayerController.Transform2D transform2D = new PlayerController.Transform2D();

        #region visibility
        /// <summary>
        /// The shadow reference is optional. Without one, the call does nothing.
        /// </summary>
        private void characterShadowVisible(bool _visible)
        {
            if (this.characterShadow)
            {
                this.characterShadow.gameObject.SetActive(_visible);
            }
        }
        
        /// <summary>
        /// Toggles the puppet component's enabled flag, not the GameObject, so state updates and
        /// events keep running while the crawler is hidden.
        /// </summary>
        protected void setVisible(bool _visible)
        {
            if (!this.puppet) { return; }
            this.puppet.enabled = _visible;
        }
        #endregion

        #region references
        [Header("internal")]
        public StickOnShape stick;
        public AnimatorParametersBody animatorParameterBody;
        public AnimatorParametersLeg animatorParameterLeg;
        
        public FeedbackPlayer feedbackPlayer;
        public GameMaterialSolver gameMaterialSolver;
        public CharacterShadow characterShadow;
        public Puppet puppet;
        public Transform bodyRoot;
        public Transform bodyAttachPoint;
        #endregion

        #region anim

        /// <summary>
        /// Set by checkCrawlerNotOnScreenBackInSpawner and read by the idle state's
        /// updateOutOfScreen. Until it is set, an idle crawler is never consumed for staying off
        /// screen.
        /// </summary>
        public bool autoDestroyInstanceAfterTooMuchTimeOutOfScreen { get; set; }
        
        
        /// <summary>
        /// The guard keeps the trigger from being fired again while a validation plays. The flag is
        /// cleared only when the animator leaves the YapValidation state (onAnimatorStateExit), and
        /// reactToYap and the move-in-front surprise poll it to wait for the animation to end.
        /// </summary>
        private void doYapValidation()
        {
            if (this.isValidatingYap) { return; }
            this.isValidatingYap = true;
            this.animatorParameterBody.setTrigger(AnimatorParametersBody.yapValidation);
        }

        /// <summary>
        /// Each waiting flag is set by the fly or dash-down state when it fires an animator
        /// trigger, and cleared in onAnimatorStateExit when the matching WaitAnim_ state ends. The
        /// states poll the flags to know that the clip has finished.
        /// </summary>
        private bool isValidatingYap = false;
        private bool isWatingTakeOffIn = false;
        private bool isWatingTakeOffOut = false;
        private bool isWatingDashIn = false;
        private bool isWatingDashHitGround = false;
        private bool isWatingDoubleDashBump = false;

        /// <summary>
        /// Values are assigned to animator states through CrawlerAnimatorStateProxy. They are
        /// matched in the two callbacks below.
        /// </summary>
        public enum AnimatorState
        {
            Explode,
            YapValidation,
            Spawn,
            Bury,
            WaitAnim_TakeOffIn,
            WaitAnim_TakeOffOut,
            WaitAnim_DashIn,
            WaitAnim_DashHitGround,
            WaitAnim_DashOut,
            WaitAnim_DashBump,
        }
        /// <summary>
        /// Only YapValidation is handled here. Entering that animator state sets the flag even when
        /// doYapValidation did not start it.
        /// </summary>
        public void onAnimatorStateEnter(CrawlerAnimatorStateProxy _state, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            switch (_state.state)
            {
                case AnimatorState.YapValidation:
                    this.isValidatingYap = true;
                    break;
            }
        }
        
        /// <summary>
        /// Exit callbacks drive gameplay transitions. The end of the explode animation consumes the
        /// crawler, the end of the bury animation finishes seeding, and the end of the spawn
        /// animation moves to idle.
        /// </summary>
        public void onAnimatorStateExit(CrawlerAnimatorStateProxy _state, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            switch (_state.state)
            {
                case AnimatorState.Explode:
                    this.states.current = this.states.consumed;
                    break;
                // Bury only completes seeding when the crawler is still in seedCompost. If the
                // state has changed, the end of the animation is ignored.
                case AnimatorState.Bury:
                    if (this.states.current == this.states.seedCompost) { this.states.seedCompost.onBuryDone(); }
                    break;
                case AnimatorState.YapValidation:
                    this.isValidatingYap = false;
                    break;
                // Triggers are reset first so that a trigger queued during the spawn animation
                // cannot fire once the crawler is idle. isSpawn is set before the transition,
                // which is why StateIdle.onStateExit is the place that clears it.
                case AnimatorState.Spawn:
                    this.animatorParameterBody.resetAllTriggers();
                    this.states.idle.isSpawn = true;
                    this.states.current = this.states.idle;
                    break;
                case AnimatorState.WaitAnim_TakeOffIn:
                    this.isWatingTakeOffIn = false;
                    break;
                case AnimatorState.WaitAnim_TakeOffOut:
                    this.isWatingTakeOffOut = false;
                    break;
                case AnimatorState.WaitAnim_DashIn:
                    this.isWatingDashIn = false;
                    break;
                case AnimatorState.WaitAnim_DashHitGround:
                    this.isWatingDashHitGround = false;
                    break;
                case AnimatorState.WaitAnim_DashBump:
                    this.isWatingDoubleDashBump = false;
                    break;
            }
        }
        #endregion
        
        #region skill powers

        /// <summary>
        /// Each flag is 1 shifted by its Power index: Explode 1, PineSeed 2, MushroomSeed 4. This
        /// matches the shifts used by addPower, removePower and hasPower.
        /// </summary>
        [Flags]
        public enum PowerMask
        {
            Explode = (1 << (int)Power.Explode),
            PineSeed = (1 << (int)Power.PineSeed),
            MushroomSeed = (1 << (int)Power.MushroomSeed),
        }
        public enum Power
        {
            Explode,
            PineSeed,
            MushroomSeed,
        }
        
        /// <summary>
        /// Separate from the behaviour state. It drives the inflate, deflate and explode animations
        /// and is saved in the archive.
        /// </summary>
        public enum BodyState
        {   
            Idle,
            ReadyToExplode,
            Explode
        }
        
        /// <summary>
        /// Returns early when the state is unchanged, so current.onBodyStateChanged only runs on a
        /// real change. The archive is written before the animator triggers fire. Deflate is only
        /// triggered on the way from ReadyToExplode to Idle; going from Explode to Idle fires no
        /// trigger.
        /// </summary>
        private void goToBodyState(BodyState _state, bool _instant = false)
        {
            if (this.bodyState == _state) { return; }
            BodyState oldState = this.bodyState;
            this.bodyState = _state;
            this.writeArchive();
            switch (this.bodyState)
            {
                case BodyState.ReadyToExplode:
                    // animate body
                    this.animatorParameterBody.setTrigger(AnimatorParametersBody.inflate);
                    break;
                case BodyState.Explode:
                    // animate body
                    this.animatorParameterBody.setTrigger(AnimatorParametersBody.explodeAndDisappear);
                    break;
                case BodyState.Idle:
                    switch (oldState)
                    {
                        case BodyState.ReadyToExplode:
                            this.animatorParameterBody.setTrigger(AnimatorParametersBody.deflate);
                            break;
                    }
                    break;
            }

            
            // The current state is notified last. StateIdle uses this to slow down and stop when
            // the crawler inflates while walking.
            this.states.current.onBodyStateChanged();
        }

        /// <summary>
        /// Starts at Idle, the enum default. checkStart's final goToBodyState(Idle) therefore
        /// returns early and notifies nothing.
        /// </summary>
        private BodyState bodyState;

        public PowerMask startPowers;

        /// <summary>
        /// Only takes effect when there is no archive and the crawler starts with the Explode
        /// power. It then starts in ReadyToExplode.
        /// </summary>
        public bool startWithPowersActivated;

        public GameplayMask gameplayFlags;
        
        /// <summary>
        /// Converts the flag index to a bit before testing the mask. For example, TutorialGrab has
        /// index 1, so the test is against mask 2.
        /// </summary>
        public bool hasGameplayFlag(GameplayFlag _gameplayFlag)
        {
            return BitMaskUtility.hasAnyFlag((int)this.gameplayFlags, 1 << (int)_gameplayFlag);
        }
        
        /// <summary>
        /// Values are bit positions. GameplayMask builds its members from them.
        /// </summary>
        public enum GameplayFlag
        {
			TutorialSeed,
			TutorialGrab,
			X = 8,
        }
        [Flags]
        public enum GameplayMask
        {
			TutorialSeed = 1 << (int)GameplayFlag.TutorialSeed,
			TutorialGrab = 1 << (int)GameplayFlag.TutorialGrab,
			X = 1 << (int)GameplayFlag.X,
        }
        /// <summary>
        /// Set from startPowers in checkStart. Until checkStart runs it is zero, so hasPower
        /// returns false for every power.
        /// </summary>
        public PowerMask powers { get; private set; }

        /// <summary>
        /// The hasPower guard makes repeated removal a no-op. addPower below works the same way for
        /// setting the bit.
        /// </summary>
        public void removePower(Power _power)
        {
            if (!this.hasPower(_power)) { return; }
            this.powers = (PowerMask)BitMaskUtility.unsetFlag((int)this.powers, 1 << (int)_power);
        }
        
        public void addPower(Power _power)
        {
            if (this.hasPower(_power)) { return; }
            this.powers = (PowerMask)BitMaskUtility.setFlag((int)this.powers, 1 << (int)_power);
        }
        
        public bool hasPower(Power _power)
        {
            return BitMaskUtility.hasAnyFlag((int)this.powers, 1 << (int)_power);
        }

        #region game material contact
        /// <summary>
        /// Previous and current materials are kept so that water-enter and water-exit feedbacks
        /// fire only on the frame the material changes.
        /// </summary>
        private GameMaterial gameMaterialContactPrev;
        private GameMaterial gameMaterialContact;

        /// <summary>
        /// Runs once per frame after the state update has moved the crawler. The change handler
        /// fires only when the solved material differs from last frame's.
        /// </summary>
        private void updateGameMaterialContact()
        {
            this.gameMaterialContactPrev = this.gameMaterialContact;
            this.gameMaterialContact = this.gameMaterialSolver.solveGameMaterial();
            if (this.gameMaterialContactPrev != this.gameMaterialContact)
            {
                this.onGameMaterialContactChanged();
            }
        }

        /// <summary>
        /// A null material counts as not water. For example, going from ice to water plays the
        /// splash; going from water to null stops it; going from ice to null does nothing.
        /// </summary>
        private void onGameMaterialContactChanged()
        {
            bool wasOnWater = this.gameMaterialContactPrev != null && this.gameMaterialContactPrev.isWater;
            bool isOnWater = this.gameMaterialContact != null && this.gameMaterialContact.isWater;
            if (!wasOnWater && isOnWater)
            {
                this.feedbackPlayer.play(Feedback.bank.crawler.waterPuddleSplash);
            }
            else if (wasOnWater && !isOnWater)
            {
                this.feedbackPlayer.stop(Feedback.bank.crawler.waterPuddleSplash);
            }
        }
        #endregion

        /// <summary>
        /// Body state is frozen while the crawler is consumed, inside a ground spawner or
        /// travelling through a puddle.
        /// </summary>
        private void updateBodyState(float _dt)
        {
            if (
                this.states.current == this.states.consumed
                || this.states.current == this.states.insideGroundSpawner
                || this.states.current == this.states.travelPuddle
            ) { return; }

            // The only automatic body transition: an Idle crawler with the Explode power that
            // touches water inflates.
            switch (this.bodyState)
            {
                case BodyState.Idle:
                    // ready to explode ?
                    if (this.gameMaterialContact && this.gameMaterialContact.isWater && this.hasPower(Power.Explode))
                    {
                        this.goToBodyState(BodyState.ReadyToExplode);
                    }
                    break;
            }

            // The tntPower animator bool mirrors canExplode, which also depends on the season, but
            // only while the crawler has the Explode power. Without the power the bool keeps its
            // last value.
            if (this.hasPower(Power.Explode))
            {
                if (this.canExplode)
                {
                    this.animatorParameterBody.setBool(AnimatorParametersBody.tntPower, true);
                }
                else
                {
                    this.animatorParameterBody.setBool(AnimatorParametersBody.tntPower, false);
                }
            }
        }

        /// <summary>
        /// update leg anim speed + played feedbacks
        /// </summary>
        private bool moveLegPrev = false;
        /// <summary>
        /// Legs animate only while stuck to an edge and moving faster than 0.2 horizontally. Speed
        /// and feedback are changed only on the frame that state flips. The feedback follows the
        /// power priority Explode, then PineSeed, then the default.
        /// </summary>
        private void updateLeg(float _dt)
        {
            bool moveLeg = (this.stick.isSticked) && Mathf.Abs(this.actualVelocity.x) > 0.2f;
            if (moveLeg != this.moveLegPrev)
            {
                this.animatorParameterLeg.normalizedSpeed = moveLeg ? 1 : 0;
                
                // play leg move feedback
                FeedbackController feedback 
                    = this.hasPower(Power.Explode) ? Feedback.bank.crawler.moveExplode
                    : this.hasPower(Power.PineSeed) ? Feedback.bank.crawler.movePine
                    : Feedback.bank.crawler.moveOther;
                
                if (moveLeg)
                { this.feedbackPlayer.play(feedback); }
                else
                { this.feedbackPlayer.stop(feedback); }
            }
            this.moveLegPrev = moveLeg;
        }

        /// <summary>
        /// Needs both ReadyToExplode and the current season being in consumePowerSeasonMask (Winter
        /// by default). It does not test the Explode power itself.
        /// </summary>
        private bool canExplode { get
        {
            return this.bodyState == BodyState.ReadyToExplode
                   && this.consumePowerSeasonMask.hasFlag(Manager.seasons.season);
        } }

        /// <summary>
        /// Unlike canExplode, this ignores the season.
        /// </summary>
        public bool isReadyToExplode()
        {
            return this.hasPower(Power.Explode) && this.bodyState == BodyState.ReadyToExplode;
        }
        #endregion

        #region movements

        #region physics
        /// <summary>
        /// Reads the material of the stuck edge. The isSticked test comes first, so stickEdge is
        /// only read while the crawler is stuck.
        /// </summary>
        protected bool isStickingOnWater { get { return this.stick.isSticked && this.stick.stickEdge.gameMaterial.isWater; } }
        protected bool isStickingOnIce { get { return this.stick.isSticked && this.stick.stickEdge.gameMaterial.isIce; } }

        /// <summary>
        /// Scales worldGravity. StateFall copies its own multiplier in on entry and puts both back
        /// to 1 on exit.
        /// </summary>
        private float gravityMultiplier = 1f;
        
        
        /// <summary>
        /// Seasons in which a ready-to-explode crawler can actually explode. It is read by
        /// canExplode and by the idle yap filter.
        /// </summary>
        public SeasonMask consumePowerSeasonMask = SeasonMask.Winter;

        /// <summary>
        /// Fixed downward gravity of 10 units per second squared. Per-crawler scaling goes through
        /// gravityMultiplier.
        /// </summary>
        public static readonly Vector2 worldGravity = new Vector2(0f, -10f);
        private Vector2 gravity { get { return CrawlerController.worldGravity * this.gravityMultiplier; } }
        public Vector2 upGravity { get { return Vector2.up; } }
        /// <summary>
        /// Tangent to upGravity. The fall state uses it to keep only sideways speed after hitting a
        /// ceiling.
        /// </summary>
        public Vector2 forwardGravity { get { return (this.upGravity).inversePerpendicular(); } }
        #endregion
        #region velocity
        /// <summary>
        /// Integrated velocity used by falls and jumps. Jump code writes it through out and ref
        /// parameters.
        /// </summary>
        private Vector2 velocity;
        /// <summary>
        /// Captured at the start of Update, before any state moves the crawler. It is both the
        /// start of the fall sweep and the reference for the measured velocity.
        /// </summary>
        private Vector2 prevPos;
        private Vector2 actualVelocity;
        private float actualSpeed;
        
        /// <summary>
        /// Called after the state update, so the measured velocity covers all of this frame's
        /// movement.
        /// </summary>
        private void updateActualVelocity(float _dt)
        {
            this.actualVelocity = this.computeActualVelocity(_dt);
            this.actualSpeed = this.actualVelocity.magnitude;
        }

        /// <summary>
        /// Velocity is the position change since prevPos divided by the frame time. For example,
        /// moving 0.05 in x over 0.02 s gives 2.5 units per second.
        /// </summary>
        private Vector2 computeActualVelocity(float _dt)
        {
            Vector2 pos = this.transform.position;
            Vector2 posDelta = pos - this.prevPos;
            Vector2 actualVelocity = posDelta / _dt;
            return actualVelocity;
        }
        #endregion

        /// <summary>
        /// A dead zone keeps facing unchanged below 0.1 total speed and within 0.01 horizontal
        /// speed. A flip mirrors the leg animator's x scale and the shadow's local x with
        /// Mathf.Abs, so the result depends only on the new facing and never flips twice.
        /// </summary>
        private void updateFacing()
        {
            bool wasFacingRight = this.isFacingRight;
            if (this.actualSpeed < 0.1f) { return; }
            
            if (this.actualVelocity.x > 0.01f)
            {
                this.isFacingRight = true;
            }
            else if (this.actualVelocity.x < -0.01f)
            {
                this.isFacingRight = false;
            }

            if (wasFacingRight == this.isFacingRight) { return; }

            Vector3 animatorScale = this.animatorParameterLeg.animator.transform.localScale;
            animatorScale.x = this.isFacingRight ? Mathf.Abs(animatorScale.x) : -Mathf.Abs(animatorScale.x);
            this.animatorParameterLeg.animator.transform.localScale = animatorScale;
            
            Vector3 shadowPos = this.characterShadow.transform.localPosition;
            shadowPos.x = this.isFacingRight ? Mathf.Abs(shadowPos.x) : -Mathf.Abs(shadowPos.x);
            this.characterShadow.transform.localPosition = shadowPos;
        }

        #region state

        /// <summary>
        /// Only two persisted outcomes. writeArchive maps the consumed, invisible and seedCompost
        /// states to Dead and everything else to Idle.
        /// </summary>
        public enum ArchiveState
        {
            Idle,
            Dead
        }

        /// <summary>
        /// Saved snapshot. Enums are written and read back as ints through the JSON value
        /// conversions.
        /// </summary>
        public struct ArchiveData
        {
            public ArchiveState state;
            public BodyState bodyState;
            public Vector2 position;
            #region json
            public JsonObject toJson()
            {
                return new JsonObject
                {
                    { "__type", "CrawlerController_ArchiveData" },
                    { "state", this.state },
                    { "bodyState", this.bodyState },
                    { "position", this.position },
                };
            }
            /// <summary>
            /// Keys that are missing leave the field at its default, so partial data falls back to
            /// Idle, Idle and the zero position.
            /// </summary>
            public void fromJson(JsonObject _json)
            {
                JsonValue jsonValue;
                if (_json.TryGetValue("state", out jsonValue)) { this.state = (ArchiveState) (int) jsonValue; }
                if (_json.TryGetValue("bodyState", out jsonValue)) { this.bodyState = (BodyState) (int) jsonValue; }
                if (_json.TryGetValue("position", out jsonValue)) { this.position = jsonValue; }
            }
            public static implicit operator JsonValue(ArchiveData value) { return new JsonValue(value.toJson()); }
            /// <summary>
            /// Builds a fresh struct and fills it from the value's object. This is what lets the
            /// archive read ArchiveData straight from JSON.
            /// </summary>
            public static implicit operator ArchiveData(JsonValue value)
            {
                ArchiveData tmp = new ArchiveData();
                tmp.fromJson(value.Object);
                return tmp;
            }
            #endregion
        }
        private class Archive : PersistentArchive<ArchiveData>
        {
        }

        /// <summary>
        /// Read only in checkStart, and only when no persistent archive exists.
        /// </summary>
        public enum StartState
        {
            Idle,
            EggBorn,
            EggBornInstant,
            InsideSpawner,
        }

        public StartState startState { get; set; }
        
        /// <summary>
        /// Base of all behaviour states. The owner is injected by init from initStates in Awake,
        /// and the protected helpers forward to owner members.
        /// </summary>
        [Serializable]
        protected abstract class State
        {
            public void init(CrawlerController _owner)
            {
                this.owner = _owner;
            }
            protected CrawlerController owner { get; private set; }

            internal virtual void onBodyStateChanged() {}
            public virtual void onStateEnter() {}
            /// <summary>
            /// Set by tryResumeState on the state being resumed, so that its onStateEnter can skip
            /// re-initialising. It stays true until that state exits.
            /// </summary>
            protected bool isResuming { get; set; } = false;

            public virtual void onStateExit()
            {
                this.isResuming = false;
                this.stateToResume = null;
            }
            public virtual void onStateUpdate(float _dt) {}
            /// <summary>
            /// Set on a temporary state, such as a fall, by the state that should come back
            /// afterwards.
            /// </summary>
            public State stateToResume { get; set; } = null;
            /// <summary>
            /// Marks the target as resuming before switching. The switch runs this state's
            /// onStateExit, which clears its own stateToResume, and then the target's onStateEnter,
            /// which already sees isResuming set.
            /// </summary>
            protected bool tryResumeState()
            {
                if (this.stateToResume != null)
                {
                    this.stateToResume.isResuming = true;
                    this.states.current = this.stateToResume;
                    this.stateToResume = null;
                    return true;
                }
                return false;
            }
            protected Vector2 gravity { get { return this.owner.gravity; } }
            protected StateList states { get { return this.owner.states; } }
            protected PlayerController.Transform2D transform2D { get { return this.owner.transform2D; } }  
            protected StickOnShape stick { get { return this.owner.stick; } }
        }

        [Serializable]
        public class AnimatorParameterEgg
        {
            public Animator animator;
        }
        
        /// <summary>
        /// Trigger and bool names are hashed once. The hashes must match the parameter names in the
        /// body animator controller.
        /// </summary>
        [Serializable]
        public class AnimatorParametersBody
        {
            public Animator animator;

            public static readonly int inflate = Animator.StringToHash("inflate");
            public static readonly int deflate = Animator.StringToHash("deflate");
            public static readonly int explodeAndDisappear = Animator.StringToHash("explode and disappear");
            public static readonly int yapValidation = Animator.StringToHash("yap validation");
            public static readonly int holeAppear = Animator.StringToHash("hole appear");
            public static readonly int holeDisappear = Animator.StringToHash("hole disappear");
            public static readonly int tntPower = Animator.StringToHash("tnt power");
            public static readonly int eggSpawn = Animator.StringToHash("egg spawn");
            public static readonly int bury = Animator.StringToHash("bury");
            public static readonly int fly = Animator.StringToHash("fly");
            public static readonly int reachAltitudeBool = Animator.StringToHash("reach fly altitude");
            public static readonly int dash = Animator.StringToHash("dash");
            public static readonly int dashHitGround = Animator.StringToHash("dash hit ground");
            public static readonly int dashDone = Animator.StringToHash("dash done");
            public static readonly int dashBounce = Animator.StringToHash("dash bounce");
            public static readonly int dashAgain = Animator.StringToHash("dash again");
            public static readonly int landingHitGround = Animator.StringToHash("landingHitGround");


            public void setTrigger(int _triggerHash)
            {
                this.animator.SetTrigger(_triggerHash);
            }
            public void setBool(int _boolHash, bool _value)
            {
                this.animator.SetBool(_boolHash, _value);
            }

            /// <summary>
            /// Resets only inflate, explodeAndDisappear, yapValidation, holeAppear and
            /// holeDisappear; the other triggers keep any pending value.
            /// </summary>
            public void resetAllTriggers()
            {
                this.animator.ResetTrigger(CrawlerController.AnimatorParametersBody.inflate);
                this.animator.ResetTrigger(CrawlerController.AnimatorParametersBody.explodeAndDisappear);
                this.animator.ResetTrigger(CrawlerController.AnimatorParametersBody.yapValidation);
                this.animator.ResetTrigger(CrawlerController.AnimatorParametersBody.holeAppear);
                this.animator.ResetTrigger(CrawlerController.AnimatorParametersBody.holeDisappear);
            }
        }
        
        [Serializable]
        public class AnimatorParametersLeg
        {
            public Animator animator;

            /// <summary>
            /// Reads and writes the leg animator's float parameter. updateLeg sets it to 1 while
            /// walking and 0 otherwise.
            /// </summary>
            public float normalizedSpeed
            {
                get { return this.animator.GetFloat(normalizedSpeedHash); }
                set { this.animator.SetFloat(normalizedSpeedHash, value); }
            }
            
            public static readonly int normalizedSpeedHash = Animator.StringToHash("normalized speed");
        }
        
        #region state list
        /// <summary>
        /// Each state is a serialized instance whose tuning is set in the inspector. The same
        /// instance is reused every time the state is entered, so fields persist between visits
        /// unless an exit handler resets them.
        /// </summary>
        [Serializable]
        protected class StateList
        {
            public StateEggBorn eggBorn;
            public StateGetOutGround getOutGround;
            public StateInsideGroundSpawner insideGroundSpawner;
            public StateIdle idle;
            public StateFall fall;
            public StateBuoyancy buoyancy;
            public StateFrozen frozen;
            public StateSeedCompost seedCompost;
            public StateTeleport teleport;
            public StateTeasePlayer teasePlayer;
            public StateMoveInFrontOfPlayer moveInFrontofPlayer;
            public StateConsumed consumed;
            public StateSwim swim;
            public StateDrown drown;
            public StateFly fly;
            public StateDashDown dashDown;
            public StateJumpOnTrunk jumpOnTrunk;
            public StateInvisible invisible;
            public StateTravelPuddle travelPuddle;

            private State m_previous;
            [NotNull] private State m_current;

            /// <summary>
            /// Time since the last transition through the current setter. setFirstState does not
            /// reset it.
            /// </summary>
            public float currentStateTimer { get; private set; }
            
            [NotNull]
            public State current
            {
                get
                {
                    return this.m_current;
                }
                // Transitions can nest: a state's onStateEnter may set current again (instant egg
                // born, travel puddle, dash-in to dash-down). That works because m_current is
                // already updated when onStateEnter runs.
                set
                {
                    DebugExt.AssertException(value != null, "don't set currentState to null!");
                    // Assigning the current state again is ignored, so its enter and exit do not
                    // run twice.
                    if (this.m_current == value) { return; }
                    this.m_current.onStateExit();
                    // The timer restarts before the new state enters. When a transition happens
                    // inside update, the += in update still adds that frame's time to the new
                    // state.
                    this.currentStateTimer = 0;
                    this.m_previous = this.m_current;
                    this.m_current = value;
                    this.m_current.onStateEnter();
                }
            }

            public State previous { get { return this.m_previous; } }

            /// <summary>
            /// Only the current state is updated.
            /// </summary>
            internal void update(float _dt)
            {
                this.current.onStateUpdate(_dt);
                this.currentStateTimer += _dt;
            }

            /// <summary>
            /// Replaces the current state without calling the old state's onStateExit and without
            /// touching previous or the timer. checkStart and tryStickGround use it, and
            /// tryStickGround is also reached from the teleport and get-out-ground states.
            /// </summary>
            public void setFirstState([NotNull] State _state)
            {
                this.m_current = _state;
                this.m_current.onStateEnter();
            }
        }
        #endregion
        
        #region state
        #region buoyancy on magic water
        
        /// <summary>
        /// Floats the crawler at a buoyancy level while unstuck. It chases a target that bobs on a
        /// sine wave and moves fast near the surface and slowly while still far from it.
        /// </summary>
        [Serializable]
        protected class StateBuoyancy : State
        {
            /// <summary>
            /// Fraction of the remaining offset covered per second. With 1.5, a crawler 2 units
            /// below the level moves 0.06 in a 0.02 s frame.
            /// </summary>
            public float reachSurfaceSpeedFactor = 1.5f;
            public float buoyancySurfaceSpeedFactor = 10.5f;
            public float amplitude = 0.2f;
            public float speed = 3f;
            private float time;

            /// <summary>
            /// Unsticks so that the stick no longer positions the crawler. An Explode crawler
            /// inflates as soon as it starts floating.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.owner.stick.unstick();

                if (this.owner.hasPower(CrawlerController.Power.Explode))
                {
                    this.owner.goToBodyState(BodyState.ReadyToExplode);
                }

                this.time = 0;
                this.owner.feedbackPlayer.play(Feedback.bank.crawler.waterBuoyancy);
            }

            public override void onStateExit()
            {
                base.onStateExit();
                this.owner.feedbackPlayer.stop(Feedback.bank.crawler.waterBuoyancy);
            }

            /// <summary>
            /// Leaves for fall when the area is gone (WaterBuoyancyStim exit) and for frozen when
            /// the water has turned to ice.
            /// </summary>
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                
                if (!this.owner.buoyancyArea)
                {
                    this.states.current = this.states.fall;
                    return;
                }

                if (this.owner.buoyancyArea.state == WaterBuoyancyArea.State.Ice)
                {
                    this.states.current = this.states.frozen;
                    return;
                }

                Vector3 buoancyLevelPos = this.owner.buoyancyArea.buoyancyLevel.position;
                // Bobbing target: with amplitude 0.2 and speed 3 the level moves by up to ±0.2
                // with a period of about 2.1 s.
                buoancyLevelPos.y += Mathf.Sin(this.time * this.speed) * this.amplitude;
                this.time += _dt;

                Vector3 pos = this.owner.transform.position;
                Vector3 deltaPos = buoancyLevelPos - pos;
                deltaPos.z = 0;

                // Distance is measured to the level itself, not to the bobbing target. Within one
                // amplitude the fast surface factor of 10.5 applies; farther away the slow factor
                // of 1.5 applies.
                float distToSurface = Mathf.Abs(this.owner.buoyancyArea.buoyancyLevel.position.y - pos.y);
                float speedFactor = distToSurface <= this.amplitude
                    ? this.buoyancySurfaceSpeedFactor
                    : this.reachSurfaceSpeedFactor;
                this.owner.transform.position += deltaPos * speedFactor * _dt;
            }

            /// <summary>
            /// Called every frame from Update before the state update, so any state except consumed
            /// can be pulled into floating once the crawler is within 1 unit horizontally of the
            /// level transform.
            /// </summary>
            public void checkEnter()
            {
                if (this.owner.buoyancyArea == null) { return; }
                if (this.owner.buoyancyArea.state == WaterBuoyancyArea.State.Ice) { return; }
                if (this.states.current == this.states.buoyancy) { return; }
                if (this.states.current == this.states.consumed) { return; }

                float distX = Mathf.Abs(this.owner.buoyancyArea.buoyancyLevel.position.x - this.owner.transform.position.x);
                if (distX < 1f)
                {
                    this.states.current = this.states.buoyancy;
                }
            }
        }

        #endregion

        #region fall

        /// <summary>
        /// Ballistic fall. Each frame it integrates velocity and then sweeps the circle from
        /// prevPos to the new position, resolving walls and ceilings with up to five recursive
        /// casts before landing on a floor.
        /// </summary>
        [Serializable]
        protected class StateFall : State
        {
            internal bool isJump;
            /// <summary>
            /// Edge hit in the current pass. Its fixture and index are passed to the next cast as
            /// an ignore, so a recursive cast does not hit the same edge again.
            /// </summary>
            private readonly Swing.Farseer.Stick.StickEdge collisionEdge = new Swing.Farseer.Stick.StickEdge();
            /// <summary>
            /// Edge from last frame's pass, kept only if the crawler slid along it. Single-sided
            /// floors use it to tell a new edge from one already touched.
            /// </summary>
            private readonly Swing.Farseer.Stick.StickEdge lastCollisionEdge = new Swing.Farseer.Stick.StickEdge();

            private bool hasMovedAwayFromCollision = false;
            
            /// <summary>
            /// Jumps set fall.gravityMultiplier before switching, and entry copies it to the owner.
            /// A fall started for another reason uses whatever value the field holds, 1 after a
            /// previous exit.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.owner.stick.unstick();

                this.owner.gravityMultiplier = this.gravityMultiplier;
                this.owner.characterShadowVisible(true);
            }
            
            /// <summary>
            /// Both multipliers go back to 1. The land feedback plays on any exit, whichever state
            /// comes next.
            /// </summary>
            public override void onStateExit()
            {
                base.onStateExit();
                this.gravityMultiplier = 1;
                this.owner.gravityMultiplier = 1f;
                this.owner.feedbackPlayer.play(Feedback.bank.crawler.land);
            }

            internal float gravityMultiplier = 1;
            private Vector2 prevStartPos;
            
            /// <summary>
            /// Velocity is updated before position. For example, v = (2, 0) with dt 0.02 becomes
            /// (2, -0.2), and the position moves by (0.04, -0.004).
            /// </summary>
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                
                Vector2 velocity = this.owner.velocity;
                velocity += this.gravity * _dt;
                this.owner.velocity = velocity;
                this.transform2D.position += velocity * _dt;

                this.detectCollisions(_dt);
            }

            /// <summary>
            /// Clears the per-frame edge, runs the recursive sweep from iteration 0, then keeps the
            /// edge as last only if the crawler slid along it. prevStartPos is saved for next
            /// frame's single-sided test.
            /// </summary>
            private void detectCollisions(float _dt)
            {
                this.collisionEdge.clear();
                this.hasMovedAwayFromCollision = false;
                this.detectCollisions(_dt, 0);
                if (this.hasMovedAwayFromCollision)
                { this.lastCollisionEdge.copyFrom(this.collisionEdge); }
                else
                { this.lastCollisionEdge.clear(); }
                
                this.prevStartPos = this.owner.prevPos;
            }
            
            /// <summary>
            /// The sweep always runs from the frame's start position to the current target, and the
            /// target moves when a wall or ceiling pushes the crawler out. After five passes any
            /// remaining overlap is left as is.
            /// </summary>
            private void detectCollisions(float _dt, int _iterationCount)
            {
                if (_iterationCount >= 5) { return; }
                
                Vector2 startPos = this.owner.prevPos;
                Vector2 endPos = this.transform2D.position;

                ShapeCastResult castResult = this.stick.shapeCastEdge(
                    startPos,
                    endPos,
                    EdgeType.All,
                    true,
                    this.collisionEdge.fixture,
                    this.collisionEdge.index
                );
                if (!castResult.success) { return; }

                // With walkOnWall the edge type is worked out again against upGravity, and walls
                // count as floors, so the crawler lands on them.
                bool useWalkOnWall = this.stick.walkOnWall;
                this.collisionEdge.init(castResult.fixture, castResult.index);
                if (useWalkOnWall)
                {
                    EdgeType edgeType = Swing.Farseer.Stick.StickEdge.getEdgeType(
                        castResult.fixture,
                        castResult.index,
                        this.owner.upGravity,
                        this.collisionEdge.normal
                    );
                    if (edgeType == EdgeType.Wall)
                    { edgeType = EdgeType.Floor; }
                    this.collisionEdge.type = edgeType;
                }

                switch (this.collisionEdge.type)
                {
                    case EdgeType.Floor:
                        // Single-sided floors are skipped while moving upward. Without walkOnWall,
                        // the break leaves the switch without sticking or recursing; with
                        // walkOnWall, the return does the same.
                        if (this.collisionEdge.gameMaterial.singleSided)
                        {
                            if (!useWalkOnWall)
                            {
                                // if going up, do not register
                                if (this.owner.velocity.y >= 0) { break; }
                            }
                            else
                            {
                                // if going up, do not register
                                if (this.owner.upGravity.dot(this.owner.velocity) >= 0) { return; }
                            }
                            
                            // For a new edge, tests which side of the edge line the bottom of the
                            // circle was on, using the cross product of the edge direction with
                            // the offset from the edge start. If it was on the negative side both
                            // at this frame's start and at the previous frame's start, the hit
                            // does not count as a landing.
                            if (this.collisionEdge.fixture != this.lastCollisionEdge.fixture ||
                                this.collisionEdge.index != this.lastCollisionEdge.index)
                            {
                                Vector2 pos = startPos - Vector2.up * this.stick.radius;
                                float cross0 = this.collisionEdge.dir.cross(pos - this.collisionEdge.p0);
                                if (cross0 < 0)
                                {
                                    Vector2 lastPos = this.prevStartPos - Vector2.up * this.stick.radius;
                                    float crossLast0 = this.collisionEdge.dir.cross(lastPos - this.collisionEdge.p0);
                                    if (crossLast0 < 0)
                                    {
                                        // On the first pass the cast is retried with this edge
                                        // ignored. On later passes the sweep stops without
                                        // landing.
                                        if (_iterationCount != 0) { break; }
                                        else { this.detectCollisions(_dt, ++_iterationCount); return; }
                                    }
                                }
                            }
                        }

                        // Projection of the contact point onto the edge, from its start. It tells
                        // whether the hit is at either end of the edge.
                        float distFromEdgeStart = Vector2.Dot(
                            this.collisionEdge.dir,
                            castResult.posAtTOI - this.collisionEdge.p0
                        );

                        // A hit within 1e-6 of an end whose neighbouring edge is a ledge corner
                        // does not land. The crawler is pushed out instead and the sweep is cast
                        // again.
                        if (distFromEdgeStart <= 1e-06f)
                        {
                            if (this.collisionEdge.prev.isLedgeCorner)
                            {
                                this.moveAwayFromCollision(_dt, endPos);
                                this.detectCollisions(_dt, ++_iterationCount);
                                return;
                            }
                        } 
                        else if (distFromEdgeStart > this.collisionEdge.length - 1e-06f)
                        {
                            if (this.collisionEdge.next.isLedgeCorner)
                            {
                                this.moveAwayFromCollision(_dt, endPos);
                                this.detectCollisions(_dt, ++_iterationCount);
                                return;
                            }
                        }

                        // A new StickEdge is passed because collisionEdge is reused on every pass
                        // and frame.
                        Swing.Farseer.Stick.StickEdge srtickEdge = new Swing.Farseer.Stick.StickEdge(this.collisionEdge);
                        this.stick.stick(srtickEdge, castResult.posAtTOI);
                        
                        // A state that started the jump with stateToResume gets control back;
                        // otherwise the crawler lands in idle.
                        if (!this.tryResumeState())
                        { this.states.current = this.states.idle; }
                        break;
                    // Walls and ceilings never stop the fall. They push the crawler out and cast
                    // again from the same start.
                    case EdgeType.Wall:
                    case EdgeType.Ceiling:
                        this.moveAwayFromCollision(_dt, endPos);
                        this.detectCollisions(_dt, ++_iterationCount);
                        break;
                    // Any other edge type throws.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            /// <summary>
            /// Places the circle at the contact point pushed out by one radius along the projected
            /// direction, then removes velocity going into the surface. The flag makes
            /// detectCollisions keep this edge as the last edge.
            /// </summary>
            private void moveAwayFromCollision(float _dt, Vector2 _castEndPos)
            {
                this.hasMovedAwayFromCollision = true;
                Vector2 posAtIntersection;
                Vector2 circlePosProj;
                this.collisionEdge.computeContact(_castEndPos, out posAtIntersection, out circlePosProj);
                this.transform2D.position = posAtIntersection + circlePosProj * this.stick.radius;
                
                switch (this.collisionEdge.type)
                {
                    case EdgeType.Ceiling:
                        // Moving up into a ceiling keeps only the speed along forwardGravity,
                        // taken as an absolute value, so the crawler stops rising.
                        if (this.owner.velocity.dot(this.owner.upGravity) > 0f)
                        {
                            this.owner.velocity = Mathf.Abs(this.owner.forwardGravity.dot(this.owner.velocity)) * this.owner.forwardGravity;
                        }
                        break;
                    case EdgeType.Wall:
                        // Moving into a wall keeps only the vertical part. For example, v = (3,
                        // -1) against a wall whose direction is (-1, 0) gives a dot product of -3,
                        // so v becomes (0, -1).
                        if (circlePosProj.dot(this.owner.velocity) <= 0)
                        {
                            this.owner.velocity = this.owner.upGravity * this.owner.upGravity.dot(this.owner.velocity);
                        }
                        break;
                }
            }
        }
        #endregion

        #region frozen on ice
        /// <summary>
        /// Held on frozen water. It only watches the buoyancy area and changes state when the ice
        /// melts or the area goes away.
        /// </summary>
        [Serializable]
        protected class StateFrozen : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                if (this.owner.hasPower(Power.Explode))
                {
                    this.owner.goToBodyState(BodyState.ReadyToExplode);
                }
                this.owner.feedbackPlayer.play(Feedback.bank.crawler.iceBuoyancy);
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                if (!this.owner.buoyancyArea)
                {
                    this.states.current = this.states.fall;
                    return;
                }
                // Water goes back to floating, an inactive area drops the crawler, and ice keeps
                // it frozen.
                switch (this.owner.buoyancyArea.state)
                {
                    case WaterBuoyancyArea.State.Water:
                        this.states.current = this.states.buoyancy;
                        break;
                    case WaterBuoyancyArea.State.Unactive:
                        this.states.current = this.states.fall;
                        break;
                    case WaterBuoyancyArea.State.Ice:
                        break;
                }
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                this.owner.feedbackPlayer.stop(Feedback.bank.crawler.iceBuoyancy);
            }
        }
        #endregion

        #region idle
        /// <summary>
        /// Ground behaviour. Each frame it decides a direction factor leftX (flee from the player,
        /// make room for crawlers, walk to an attract point, or stay), slows down near walls and
        /// crawlers, smooths the speed, and moves along the stuck edge, jumping off ledges and
        /// diving into water.
        /// </summary>
        [Serializable]
        protected class StateIdle : State
        {
            [Serializable] public class MoveOnPlayerDist
            {
                public float min = 5;
                public float max = 10;
            }

            [Serializable]
            public enum FleeingState
            {
                Safe,
                FleeingFromPlayer,
                Blocked,
                MakingRoomForOtherCrawler,
            }
            /// <summary>
            /// Only used when autoDestroyInstanceAfterTooMuchTimeOutOfScreen is set.
            /// </summary>
            [Tooltip("If the spawner tells the instance to auto destroy after some times, this is that time!")]
            public float timeAutoDestructOutOfScreen = 2.5f;
            public float jumpImpulseLedge;
            public float jumpImpulseExplode;


            #region timers
            private float timeNotMovingOutOfScreen;
            #endregion
            #region attributes
            public MoveOnPlayerDist moveOnPlayerDist;
            /// <summary>
            /// Written every frame by checkMoveOption, avoidOtherCrawler and checkObstacles. Other
            /// crawlers read it to decide whether to avoid or help this one.
            /// </summary>
            public FleeingState fleeingState;
            /// <summary>
            /// Last frame's fleeing state. It gives the flee rule its hysteresis and tells when
            /// fleeing starts.
            /// </summary>
            private FleeingState prevFleeingState;
            [Header("speed and react")]
            public float moveSpeedMin = 1f;
            [FormerlySerializedAs("moveSpeed")] public float moveSpeedMax = 1f;
            
            /// <summary>
            /// Fractions of the speed gap closed per 60 Hz frame, scaled by dt*60 in onStateUpdate.
            /// With 0.08 at 1/60 s, 8% of the gap is closed.
            /// </summary>
            [Range(0f, 1f)]
            public float accelerationSmoothFactor = 0.05f;
            [Range(0f, 1f)]
            public float decelerationSmoothFactor = 0.08f;

            [Header("ledge")]
            public float jumpSpeedLedge = 4f;
            public float jumpGravityMultiplier = 1f;
            [Header("explode")]
            public float jumpSpeedExplode = 6f;
            public float jumpGravityMultiplierExplode = 1f;
            [Header("slope")]
            public float jumpSlopeInfluence = 1;
            #endregion

            /// <summary>
            /// Scales the target speed. deccelAndStopMove lowers it while braking and puts it back
            /// to 1 afterwards.
            /// </summary>
            private float targetSpeedFactor = 1f;
            
            #region internal properties
            private float maxSpeed;
            private float speed;
            private bool blocked;
            /// <summary>
            /// Signed direction and strength of movement. Magnitudes above 0.15 move the crawler,
            /// and avoidance and obstacle slowdown scale it.
            /// </summary>
            private float leftX;
            private bool tutorialAvoidMoveAwayFromPlayer;
            private Transform attractPoint;
            private float attractPointInitDeltaSign;
            private bool moveForward;
            private bool isReactingToYap;

            public bool isSpawn { get; set; }
            #endregion

            public float minSpaceToWall = 1;
            public float minSpaceBetweenCrawlers = 1;
            public float spaceBetweenCrawlers = 1;

            /// <summary>
            /// Tutorial crawlers with either the seed or the grab flag never flee the player.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.owner.characterShadowVisible(true);
                this.tutorialAvoidMoveAwayFromPlayer = this.owner.hasGameplayFlag(GameplayFlag.TutorialSeed)
                                                       || this.owner.hasGameplayFlag(GameplayFlag.TutorialGrab);
            }
            
            /// <summary>
            /// Clears movement so a later return to idle starts from rest. isSpawn and
            /// isReactingToYap are cleared here as well.
            /// </summary>
            public override void onStateExit()
            {
                base.onStateExit();
                this.stopMove();
                this.speed = 0;
                this.maxSpeed = 0;
                this.isSpawn = false;
                this.isReactingToYap = false;
                this.blocked = false;
                this.leftX = 0;
            }

            /// <summary>
            /// An inflation while walking starts a brake coroutine of at most 1 unit or 1 second.
            /// </summary>
            internal override void onBodyStateChanged()
            {
                base.onBodyStateChanged();
                switch (this.owner.bodyState)
                {
                    case BodyState.ReadyToExplode:
                        if (this.isMoving)
                        {
                            this.owner.StartCoroutine(this.deccelAndStopMove(1f, 1f));
                        }
                        break;
                }
            }

            /// <summary>
            /// Speed factor falls from 1 toward 0.2 as the squared distance covered grows relative
            /// to the squared limit. For example, after 0.5 of 1 unit, t = 0.25 and the factor is
            /// 0.8.
            /// </summary>
            private IEnumerator deccelAndStopMove(float _maxStopDist, float _maxStopTime)
            {
                // lerp speed to 0
                Vector2 startPos = this.owner.transform2D.position;
                float maxDistSqr = _maxStopDist * _maxStopDist;

                float timeRemaining = _maxStopTime;

                this.targetSpeedFactor = 1f;

                bool done = false;
                while (!done)
                {
                    yield return null;
                    timeRemaining -= Time.deltaTime;
                
                    float sqrDist = Vector2.SqrMagnitude(this.owner.transform2D.position - startPos);
                    float t = Mathf.Clamp01(sqrDist / maxDistSqr);

                    this.targetSpeedFactor = Mathf.Lerp(1f, 0.2f, t);

                    // Ends when the time runs out, or as soon as t is about zero, meaning the
                    // crawler has covered almost no distance since the start.
                    if (timeRemaining < 0f || t.approx(0))
                    {
                        done = true;
                        continue;
                    }
                }

                // The factor is restored before stopping, so later movement runs at full speed.
                this.targetSpeedFactor = 1f;
            
                // stop move
                this.stopMove();
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // Fleeing state is reset to Safe every frame and rebuilt by checkMoveOption; the
                // previous value is kept for hysteresis.
                this.prevFleeingState = this.fleeingState;
                this.fleeingState = FleeingState.Safe;
                
                // can't move without stick
                if (!this.stick.checkStick())
                {
                    // Losing the stick drops the crawler, and its measured velocity becomes the
                    // fall's starting velocity.
                    this.owner.velocity = this.owner.computeActualVelocity(_dt);
                    this.states.current = this.states.fall;
                    return;
                }
                
                // check move options
                this.checkMoveOption();

                // A blocked crawler stands still, but the off-screen timer keeps running so that
                // it can still be removed.
                if (this.blocked)
                {
                    this.stopMove();
                    this.speed = 0;
                    this.updateOutOfScreen(_dt);
                    return;
                }

                bool isMoving = Mathf.Abs(this.leftX) > 0.15f;

                float targetSpeed = isMoving ? this.leftX * this.maxSpeed : 0;
                targetSpeed *= this.targetSpeedFactor;

                // Acceleration is only detected when speed is already above 0.001 and the target
                // is larger, or when the speed is below 0.001 and the target is more negative.
                // From rest toward a positive target neither holds, so the deceleration factor
                // applies: speed 0 with target 2 at 60 Hz gives 0.16.
                bool isAccelerating = this.speed > 0.001f && targetSpeed > this.speed;
                bool isAcceleratingBackward = this.speed < 0.001f && -targetSpeed > -this.speed;
                
                float speedSmoothFactor = isAccelerating || isAcceleratingBackward ? this.accelerationSmoothFactor : this.decelerationSmoothFactor;
                this.speed += (targetSpeed - this.speed) * Mathf.Clamp01(speedSmoothFactor * _dt *60);

                float diff = this.speed * _dt;

                Vector2 pos, surfaceUp;
                // moveAlongEdge returns false when the crawler runs off the edge, which starts a
                // ledge jump.
                bool sticked = this.stick.moveAlongEdge(diff, this.speed, true, out pos, out surfaceUp);
                if (!sticked)
                {
                    // Ledge jump direction follows the sign of speed. With jumpSpeedLedge 4 the
                    // requested velocity is (±2, 2), and the ledge impulse is added along the
                    // blended up.
                    this.jump(
                        _dt,
                        new Vector2(this.speed > 0 ? 0.5f : -0.5f, 0.5f) * this.jumpSpeedLedge,
                        this.jumpImpulseLedge,
                        this.jumpGravityMultiplier
                    );
                }
                else
                {
                    // onMove is raised only while the crawler is still stuck and actually moved
                    // this frame.
                    if (this.owner.onMove != null && (diff * diff) > 0)
                    {
                        this.owner.onMove(this.owner);
                    }
                }
               
                // Checked after moving. An Explode crawler swims and any other drowns, and the
                // return skips this frame's position update.
                if (this.owner.isStickingOnWater)
                {
                    this.owner.feedbackPlayer.play(Feedback.bank.crawler.dive);

                    if (this.owner.hasPower(Power.Explode))
                    {
                        this.states.current = this.states.swim;
                    }
                    else
                    {
                        this.states.current = this.states.drown;
                    }
                    return;
                }
                
                this.transform2D.position = pos;
                this.transform2D.up = surfaceUp;
                
                this.updateOutOfScreen(_dt);
            }

            /// <summary>
            /// Counts time spent both nearly still (speed within 0.05 of zero) and outside the
            /// camera, and resets when either stops being true. With the default 2.5 s, the crawler
            /// is consumed instantly after 2.5 s still and off screen.
            /// </summary>
            private void updateOutOfScreen(float _dt)
            {
                if (this.owner.autoDestroyInstanceAfterTooMuchTimeOutOfScreen)
                {
                    // eventually destroy
                    if (this.speed.approx(0, 0.05f) &&
                        !Manager.camera.contains(this.owner.transform.position2d()))
                    {
                        this.timeNotMovingOutOfScreen += _dt;
                        if (this.timeNotMovingOutOfScreen > this.timeAutoDestructOutOfScreen)
                        {
                            // instant makes the consumed callback fire on the next update instead
                            // of after the 2 s delay.
                            this.owner.states.consumed.param.instant = true;
                            this.owner.states.current = this.owner.states.consumed;
                        }
                    }
                    else
                    {
                        this.timeNotMovingOutOfScreen = 0;
                    }
                }
            }

            /// <summary>
            /// Order of priority: an attract point wins, then the reasons to stay put (reacting to
            /// a yap, tutorial, fog), then fleeing the player. Avoidance and obstacle checks run
            /// only after the flee decision.
            /// </summary>
            private void checkMoveOption()
            {
                if (this.attractPoint)
                {
                    float distX = this.attractPoint.positionX() - this.owner.transform.positionX();
                    float sign = Mathf.Sign(distX);
                    this.maxSpeed = this.owner.bodyState == BodyState.ReadyToExplode ? this.moveSpeedMin : this.moveSpeedMax;
                    this.leftX = sign;
                    this.blocked = false;
                    // The crawler walks toward the point until the sign of the offset flips
                    // relative to the sign stored by walkNearPoint, then stays blocked while
                    // attractPoint is set.
                    if (sign * this.attractPointInitDeltaSign < 0)
                    {
                        this.leftX = 0f;
                        this.blocked = true;
                        return;
                    }
                    return;
                }
                if (this.isReactingToYap || this.tutorialAvoidMoveAwayFromPlayer || this.owner.isInFog)
                {
                    this.blocked = true;
                    this.leftX = 0;
                    return;
                }
                // Not fleeing leaves leftX at 0, but the avoidance below can still push the
                // crawler away from others.
                if (!this.shouldMoveAwayFromPlayer())
                {
                    this.blocked = false;
                    this.leftX = 0;
                }
                else
                {
                    this.fleeingState = FleeingState.FleeingFromPlayer;
                    // Speed restarts from zero when fleeing begins or when maxSpeed is below the
                    // minimum, as it is after onStateExit zeroes it.
                    if (this.prevFleeingState == FleeingState.Safe || this.maxSpeed < this.moveSpeedMin)
                    {
                        this.maxSpeed = this.owner.bodyState == BodyState.ReadyToExplode ? this.moveSpeedMin : this.moveSpeedMax;
                        this.speed = 0;
                    }
                    PlayerController player = Manager.main.player;
                    Vector2 playerPos = player.transform.position2d();
                    Vector2 pos = this.owner.transform.position2d();
                    float distX = pos.x - playerPos.x;
                    // Flee direction is away from the player: a crawler to the right of the player
                    // moves right.
                    this.moveForward = Mathf.Sign(distX) > 0;
                    this.blocked = false;
                    this.leftX = this.moveForward ? 1 : -1;
                }
                
                // check crawler in front
                this.avoidOtherCrawler();

                // check walls in front
                this.checkObstacles();
            }

            /// <summary>
            /// Pushes this crawler away from nearby idle crawlers. The push grows as the gap
            /// shrinks, adds to the current leftX, and replaces it when the other crawler is
            /// blocked and very close.
            /// </summary>
            private void avoidOtherCrawler()
            {
                // avoidance technique

                Vector2 pos = this.owner.transform.position2d();
                PlayerController player = Manager.main.player;
                Vector2 pDist = pos - player.transform.position2d();

                foreach (CrawlerController crawler in CrawlerController.crawlers)
                {
                    if (crawler == this.owner) { continue; }
                    // Only idle crawlers take part. Crawlers flying, falling or in other states
                    // are ignored.
                    if (crawler.states.current != crawler.states.idle) { continue; }
                    StateIdle idleState = crawler.states.idle;

                    // The push is scaled by the full spacing, but only crawlers within 80% of it
                    // are considered. With spacing 1, a crawler at squared distance 0.25 gives a
                    // push of 1 - 0.25 = 0.75.
                    float spaceMinSqrCurrent = this.spaceBetweenCrawlers.sqr();
                    float spaceMinSqrOther = (this.spaceBetweenCrawlers * 0.8f).sqr();
                    // already moving and faster ? don't need to avoid that one
                    if (
                           Mathf.Abs(this.speed) > 0.1f
                        && Mathf.Abs(this.speed) > Mathf.Abs(idleState.speed)
                        && idleState.fleeingState != FleeingState.Blocked
                    ) { continue; }

                    // d points from the other crawler to this one, so the sign of d.x is the push
                    // direction.
                    Vector2 crwPos = crawler.transform.position2d();
                    Vector2 d = pos - crwPos;
                    float distSqr = d.sqrMagnitude;
                    if (distSqr > spaceMinSqrOther) { continue; }
                    // Skips the push when the pair is farther apart than the minimum spacing, the
                    // player is within 2 vertically and within min+spacing+1, and the other
                    // crawler lies on the side away from the player (d against pDist).
                    if (
                           distSqr > this.minSpaceBetweenCrawlers.sqr()
                        && Mathf.Abs(pDist.y) <= 2
                        && Vector2.Dot(d, pDist) < 0 && pDist.sqrMagnitude <= (this.moveOnPlayerDist.min+this.spaceBetweenCrawlers+1).sqr()
                    ) { continue; }

                    this.fleeingState = FleeingState.MakingRoomForOtherCrawler;
                    // Next to a blocked crawler inside the minimum spacing, the push replaces
                    // leftX and speed restarts from zero.
                    if (idleState.fleeingState == FleeingState.Blocked && distSqr < this.minSpaceBetweenCrawlers.sqr())
                    {
                        this.leftX = (Mathf.Sign(d.x) > 0 ? 1 : -1) * (1 - distSqr /spaceMinSqrCurrent);
                        this.moveForward = Mathf.Sign(this.leftX) > 0;
                        this.maxSpeed = this.owner.bodyState == BodyState.ReadyToExplode ? this.moveSpeedMin : this.moveSpeedMax;
                        this.speed = 0;
                        return;
                    }

                    this.leftX += (Mathf.Sign(d.x) > 0 ? 1 : -1) * (1 - distSqr / spaceMinSqrCurrent);
                    this.moveForward = Mathf.Sign(this.leftX) > 0;
                    this.maxSpeed = this.owner.bodyState == BodyState.ReadyToExplode ? this.moveSpeedMin : this.moveSpeedMax;
                    // A much faster neighbour (more than 1 unit per second faster) passes its
                    // speed on, so the group moves together.
                    if (Mathf.Abs(idleState.speed) > 0.1f && Mathf.Abs(idleState.speed) - Mathf.Abs(this.speed) > 1)
                    {
                        this.speed = idleState.speed;
                    }
                }
            }

            /// <summary>
            /// Casts along the stuck edge in the movement direction up to three times
            /// minSpaceToWall. Within the minimum the crawler is blocked; between the minimum and
            /// the maximum, leftX is scaled down linearly. Crawlers ahead then slow it the same
            /// way, using squared distances.
            /// </summary>
            private void checkObstacles()
            {
                Vector2 pos = this.owner.transform.position2d();
                float minSpaceToWall = this.minSpaceToWall;
                float maxSpaceToWall = this.minSpaceToWall * 3f;
                Vector2 castEnd = pos + this.stick.stickEdge.dir * (this.moveForward ? 1 : -1) * maxSpaceToWall;
                ShapeCastResult castResult = this.stick.shapeCastEdge(
                    pos,
                    castEnd,
                    EdgeType.Wall,
                    false,
                    null,
                    -1,
                    null,
                    0.1f
                );

                // Runs after the cast; a crawler that is no longer stuck is marked blocked.
                if (!this.owner.stick.isSticked)
                {
                    this.fleeingState = FleeingState.Blocked;
                    this.blocked = true;
                    this.leftX = 0;
                    this.speed = 0;
                    return;
                }

                if (castResult.success)
                {
                    float dist = Mathf.Abs(castResult.posAtTOI.x - pos.x);
                    if (dist <= minSpaceToWall)
                    {
                        this.fleeingState = FleeingState.Blocked;
                        this.blocked = true;
                        this.leftX = 0;
                        this.speed = 0;
                        return;
                    }

                    // Linear slowdown. With a minimum of 1, the maximum is 3, and a wall at 2
                    // gives (2-1)/(3-1) = 0.5.
                    float slowDownFactor = (dist - minSpaceToWall) / (maxSpaceToWall - minSpaceToWall);
                    this.blocked = false;
                    this.leftX *= slowDownFactor;
                }

                foreach (CrawlerController crawler in CrawlerController.crawlers)
                {
                    if (crawler == this.owner) { continue; }
                    if (crawler.states.current != crawler.states.idle) { continue; }
                    Vector2 crwPos = crawler.transform.position2d();
                    Vector2 d = crwPos - pos;
                    // Only idle crawlers on the side of travel matter.
                    int signCurrent = (Mathf.Sign(d.x) > 0 ? 1 : -1);
                    int signExpected = this.moveForward ? 1 : -1;
                    if (signCurrent != signExpected) { continue; }
                    
                    float minSqr = this.minSpaceBetweenCrawlers.sqr();
                    float maxSqr = (this.minSpaceBetweenCrawlers * 3f).sqr();
                    float distSqr = d.sqrMagnitude;
                    if (distSqr > maxSqr) { continue; }
                    if (distSqr <= minSqr)
                    {
                        this.fleeingState = FleeingState.Blocked;
                        this.blocked = true;
                        this.leftX = 0;
                        this.speed = 0;
                        return;
                    }
                    // Uses squared distances: with minimum 1 the band is 1 to 9, so a crawler 2
                    // away (squared 4) gives (4-1)/(9-1) = 0.375.
                    float slowDownFactor = (distSqr - minSqr) / (maxSqr - minSqr);
                    this.blocked = false;
                    this.leftX *= slowDownFactor;
                }
            }

            /// <summary>
            /// &amp;&amp; binds tighter than ||, so the yap is ignored when the body is exploding,
            /// or when it is ready to explode in a season that allows the explosion.
            /// </summary>
            public void onEvent(FullscreenYapStim _stim)
            {
                if (
                       this.owner.bodyState == BodyState.Explode
                    || this.owner.bodyState == BodyState.ReadyToExplode
                       && this.owner.consumePowerSeasonMask.hasFlag(Manager.seasons.season)
                ) { return; }
                this.owner.StartCoroutine(this.reactToYap());
            }

            /// <summary>
            /// The requested velocity replaces the current one, and the impulse is added along up
            /// blended toward the surface normal. Fall is set up as a jump with the given gravity
            /// multiplier before the switch, so its onStateEnter uses it.
            /// </summary>
            private void jump(float _dt, Vector2 _requestedVelocity, float _jumpSpeed, float _gravityMultiplier)
            {
                this.transferVelocity(_dt, _requestedVelocity, out this.owner.velocity);
                this.addJumpImpulse(_jumpSpeed, ref this.owner.velocity);
        
                this.states.fall.gravityMultiplier = _gravityMultiplier;
                this.states.fall.isJump = true;
                this.states.current = this.states.fall;
                this.owner.feedbackPlayer.play(Feedback.bank.crawler.jump);
            }
            private void transferVelocity(float _dt, Vector2 _requestedVelocity, out Vector2 _velocity)
            {
                _velocity = _requestedVelocity;
            }
            private void addJumpImpulse(float _jumpSpeed, ref Vector2 _velocity)
            {
                Vector2 surfaceUp = this.transform2D.up;
                // jumpSlopeInfluence sets, through lerpDirection, how far the impulse leans from
                // world up toward the surface normal.
                Vector2 up = Vector2.up.lerpDirection(surfaceUp, this.jumpSlopeInfluence);
                _velocity = _velocity + up * _jumpSpeed;
            }

            /// <summary>
            /// True when leftX is above 0.15 and the crawler is not blocked. onBodyStateChanged and
            /// reactToYap use it to decide whether to stop.
            /// </summary>
            private bool isMoving { get { return this.leftX > 0.15f && !this.blocked; } }
            private bool isMovingForward { get { return this.moveForward; } }

            /// <summary>
            /// Runs as a coroutine on the owner. While it runs, isReactingToYap keeps
            /// checkMoveOption blocking movement, and the flag is cleared at the end or on exit
            /// from idle.
            /// </summary>
            private IEnumerator reactToYap()
            {
                this.isReactingToYap = true;

                // A pine seed crawler takes off instead of playing the validation.
                if (this.owner.hasPower(CrawlerController.Power.PineSeed))
                {
                    this.states.current = this.states.fly;
                }
                else
                {
                    PlayerController player = Manager.main.player;
                    Vector2 pos = this.owner.transform.position2d();
                    Vector2 playerPos = player.transform.position2d();
                    Vector2 vDist = pos - playerPos;
                    float dist = Mathf.Clamp(vDist.magnitude, 0f, 10f);
                    // delay based on distance
                    float delay = Mathf.Lerp(0.1f, 0.5f, Mathf.InverseLerp(0f, 10f, dist));
                    // Delay grows with distance to the player, clamped to 10. At 5 units it is
                    // lerp(0.1, 0.5, 0.5) = 0.3 s, so far crawlers react later than near ones.
                    if (delay > 0)
                    {
                        yield return Wait.forSeconds(delay);
                    }

                    if (this.isMoving)
                    {
                        this.stopMove();
                    }

                    this.owner.doYapValidation();
                    // Waits until the animator leaves the YapValidation state, which clears the
                    // flag.
                    while (this.owner.isValidatingYap)
                    {
                        yield return null;
                    }
                }
                
                this.isReactingToYap = false;
            }
            
            /// <summary>
            /// Hysteresis: fleeing starts only within moveOnPlayerDist.min horizontally and 2
            /// vertically, and keeps going until moveOnPlayerDist.max, whatever the vertical gap.
            /// With 5 and 10, a player 7 away starts no flight but keeps an existing one going.
            /// </summary>
            private bool shouldMoveAwayFromPlayer()
            {
                PlayerController player = Manager.main.player;
                Vector2 pos = this.owner.transform.position2d();
                Vector2 pDist = pos - player.transform.position2d();
                float distX = Mathf.Abs(pDist.x);
                if (distX > this.moveOnPlayerDist.max) { return false; }
                if (this.prevFleeingState == FleeingState.FleeingFromPlayer && distX < this.moveOnPlayerDist.max) { return true; }
                
                float distY = Mathf.Abs(pDist.y);
                if (distY > 2) { return false; }
                
                // Between min and max, the crawler still flees when an idle neighbour that is
                // already fleeing is within min distance on the same side.
                if (distX < this.moveOnPlayerDist.min) { return true; }
                
                // help nearby crawlers who flee
                foreach (CrawlerController crawler in CrawlerController.crawlers)
                {
                    if (crawler == this.owner) { continue; }
                    if (crawler.states.current != crawler.states.idle) { continue; }
                    StateIdle idleState = crawler.states.idle;
                    if (idleState.fleeingState != FleeingState.FleeingFromPlayer) { continue; }
                    Vector2 crwPos = crawler.transform.position2d();
                    
                    // check if close to the player
                    Vector2 crwPDist = pos - crwPos;
                    // Compares the side the other crawler is on with the side the player is on,
                    // relative to this crawler.
                    bool isComingForTheSamePlayer = Mathf.Sign(crwPDist.x) > 0 == Mathf.Sign(pDist.x) > 0;
                    if(!isComingForTheSamePlayer) { continue; }
                    bool tooClose = crwPDist.sqrMagnitude < this.moveOnPlayerDist.min.sqr();
                    if(!tooClose) { continue; }

                    return true;
                }
                
                return false;
            }

            private void stopMove()
            {
                this.leftX = 0f;
            }

            /// <summary>
            /// Explosion jump. The horizontal direction comes from the last movement direction, and
            /// _dt is passed as 0.
            /// </summary>
            internal void jumpExplosion()
            {
                this.jump(0, this.getJumpExplosionRequestedVelocity(), this.jumpImpulseExplode, this.jumpGravityMultiplierExplode);
            }

            private Vector2 getJumpExplosionRequestedVelocity()
            {
                return new Vector2(this.isMovingForward ? 0.5f : -0.5f, 0.5f) * this.jumpSpeedExplode;
            }

            /// <summary>
            /// Records the side the point is on at the time of the call. checkMoveOption stops the
            /// crawler once it crosses to the other side. For example, point at x 10 and crawler at
            /// x 4 gives +1; past x 10 the sign is -1 and the product is negative.
            /// </summary>
            internal void walkNearPoint(Transform _attractPoint)
            {
                this.attractPoint = _attractPoint;
                float distX = this.attractPoint.positionX() - this.owner.transform.positionX();
                this.attractPointInitDeltaSign = Mathf.Sign(distX);
            }
        }
        #endregion

        #region seed
        /// <summary>
        /// Plants the crawler into a compost. A mushroom seed waits for the bury animation
        /// (finished through onAnimatorStateExit and onBuryDone); any other seed finishes
        /// immediately.
        /// </summary>
        [Serializable]
        protected class StateSeedCompost : State
        {
            public struct Param
            {
                public CompostEvent compostEvent;
            }
            public Param param;

            public override void onStateEnter()
            {
                base.onStateEnter();
                if (this.owner.hasPower(Power.MushroomSeed))
                {
                    this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.bury);
                }
                else
                {
                    // don't care about animation
                    if (this.owner.hasPower(Power.PineSeed))
                    {
                        this.owner.feedbackPlayer.play(Feedback.bank.crawler.seedPine);
                    }

                    // Completes on entry, so the crawler is deactivated during the transition that
                    // enters this state.
                    this.onSeedAnimDone();
                }
                this.owner.characterShadowVisible(false);
            }

            /// <summary>
            /// Raises onSeed, tells the compost through a SeedEvent, drops the event reference and
            /// deactivates the GameObject. Deactivation ends Update and, through OnDisable, removes
            /// the crawler from the crawlers list.
            /// </summary>
            private void onSeedAnimDone()
            {
                if (this.owner.onSeed != null)
                { this.owner.onSeed(this.owner); }
                
                SeedEvent data = new SeedEvent();
                data.sender = this.owner;
                this.param.compostEvent.sender.gameObject.sendEvent(data);
                this.param.compostEvent = null;
                
                this.owner.gameObject.SetActive(false);
            }

            internal void onBuryDone()
            {
                this.onSeedAnimDone();
            }
        }
        
        #endregion

        #region tease player
        
        /// <summary>
        /// Scripted walk in a fixed direction. It can wait until the crawler is on screen first,
        /// and it ends in idle at a ledge or on a Stop event.
        /// </summary>
        [Serializable]
        protected class StateTeasePlayer : State
        {
            public float moveSpeedFactor = 1;
            private float moveSign;
            private float speed;

            private enum SubState
            {
                Stop,
                Move,
                WaitForVisibility,
            }
            
            private SubState subState = SubState.Stop;

            /// <summary>
            /// Called whatever the current state is. A start while already teasing is ignored, and
            /// Stop forces idle from any state.
            /// </summary>
            internal void onEvent(CrawlerTeasePlayerEvent _event)
            {
                switch (_event.state)
                {
                    case CrawlerTeasePlayerEvent.State.StartRight:
                    case CrawlerTeasePlayerEvent.State.StartLeft:
                        if (this.states.current == this.states.teasePlayer) { break; }
                        this.moveSign = _event.state == CrawlerTeasePlayerEvent.State.StartRight ? 1 : -1;
                        // With basedOnVisibility the crawler waits until it is on screen before
                        // moving.
                        this.subState = _event.basedOnVisibility ? SubState.WaitForVisibility : SubState.Move;
                        this.states.current = this.states.teasePlayer;
                        break;
                    case CrawlerTeasePlayerEvent.State.Stop:
                        this.subState = SubState.Stop;
                        this.states.current = this.states.idle;
                        break;
                }
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
            
                switch (this.subState)
                {
                    case SubState.Move:
                        // Speed is the idle state's maximum times moveSpeedFactor, with no
                        // smoothing.
                        this.speed = this.moveSign * this.states.idle.moveSpeedMax * this.moveSpeedFactor;

                        Vector2 pos, surfaceUp;
                        float diff = this.speed * _dt;
                        bool sticked = this.stick.moveAlongEdge(diff,this.speed, true, out pos, out surfaceUp);
                        this.transform2D.position = pos;
                        this.transform2D.up = surfaceUp;

                        // Leaving the edge ends the tease in idle instead of jumping.
                        if (!sticked)
                        {
                            this.subState = SubState.Stop;
                            this.states.current = this.states.idle;
                        }

                        break;
                    case SubState.WaitForVisibility:
                        // Visible means a square two radii wide, centred on the crawler, lies
                        // inside the camera.
                        Bounds bounds = new Bounds(this.owner.transform.position, new Vector3(this.stick.radius * 2, this.stick.radius *2, 0f));
                        if (Manager.camera.contains(bounds))
                        {
                            this.subState = SubState.Move;
                        }
                        break;
                }
            }
        }
        #endregion

        #region move in front of player

        /// <summary>
        /// Scripted run that keeps ahead of the player. It speeds up while the player is closer
        /// than minDistance, slows down beyond maxDistance, keeps its speed in between, and jumps
        /// ledges with a resume back into this state.
        /// </summary>
        [Serializable]
        protected class StateMoveInFrontOfPlayer : State
        {
            public bool allowChangeDirection;
            public bool doSurprise;
            public float maxSpeed = 15f;
            public float maxDistance = 5f;
            public float minDistance = 3f;
            public float speedIncreaseSmooth = 4f;
            public float speedDecreaseSmooth = 8f;

            private bool surpriseDone;
            private bool surpriseTriggered;
            private Transform playerTransform;
            private bool keepMoving;
            private float speedTarget;
            private bool moveRight;

            public override void onStateEnter()
            {
                base.onStateEnter();
                // When the crawler resumes after a ledge jump, the player reference and direction
                // are kept.
                if (this.isResuming) { return; }

                this.playerTransform = Manager.main.player.transform;
                // With a fixed direction, the crawler runs away from the player's side at entry:
                // right when the player is to its left.
                if (!this.allowChangeDirection)
                {
                    this.moveRight = Manager.main.player.transform2D.position.x < this.owner.transform2D.position.x;
                }
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // After the surprise yap starts, movement pauses until the validation animation
                // ends.
                if (this.surpriseTriggered && !this.surpriseDone)
                {
                    this.surpriseDone = !this.owner.isValidatingYap;
                    if (!this.surpriseDone) { return; }
                }

                Vector2 playerPos = this.playerTransform.transform.position2d();
                Vector2 pos = this.transform2D.position;
                float dist = Vector2.Distance(playerPos, pos);

                // Once CrawlerKeepMovingEvent has set keepMoving, the crawler keeps accelerating
                // toward maxSpeed whatever the distance.
                if (this.keepMoving)
                {
                    float speedDelta = this.maxSpeed - this.speedTarget;
                    this.speedTarget += _dt * speedDelta * this.speedIncreaseSmooth;
                }
                else if (dist < this.minDistance)
                {
                    // The first time the player comes within minDistance, an optional surprise
                    // plays before the crawler starts running.
                    if (this.doSurprise && !this.surpriseTriggered)
                    {
                        this.surpriseTriggered = true;
                        this.owner.doYapValidation();
                        return;
                    }
                    // Exponential approach: with maxSpeed 15, speedTarget 0, smoothing 4 and dt
                    // 0.02 the target rises by 1.2.
                    float speedDelta = this.maxSpeed - this.speedTarget;
                    this.speedTarget += _dt * speedDelta * this.speedIncreaseSmooth;
                }
                else if (dist > this.maxDistance)
                {
                    // Decay toward zero: with smoothing 8 and dt 0.02, speedTarget shrinks to 84%
                    // each frame.
                    float speedDelta = this.speedTarget - 0f;
                    this.speedTarget -= _dt * speedDelta * this.speedDecreaseSmooth;
                }

                bool isMoving = this.speedTarget > 1e-06f;
                // With allowChangeDirection the run direction is worked out again each frame so it
                // keeps pointing away from the player.
                if (this.allowChangeDirection)
                {
                    this.moveRight = playerPos.x < pos.x;
                }

                int moveSign = isMoving ? (this.moveRight ? 1 : -1) : 0;
                float speed = moveSign * this.speedTarget;
                float diff = speed * _dt;

                Vector2 newPos, surfaceUp;
                bool sticked = this.stick.moveAlongEdge(diff, speed, true, out newPos, out surfaceUp);
                // Ledge jumps use the idle state's jump tuning.
                if (!sticked)
                {
                    this.jump(
                        _dt,
                        new Vector2(speed > 0 ? 0.5f : -0.5f, 0.5f) * this.states.idle.jumpSpeedLedge,
                        this.states.idle.jumpImpulseLedge,
                        this.states.idle.jumpGravityMultiplier
                    );
                }

                this.transform2D.position = newPos;
                this.transform2D.up = surfaceUp;
            }

            /// <summary>
            /// Like the idle jump, but it sets stateToResume so that landing comes back here
            /// through tryResumeState instead of going to idle.
            /// </summary>
            private void jump(float _dt, Vector2 _requestedVelocity, float _jumpSpeed, float _gravityMultiplier)
            {
                this.transferVelocity(_dt, _requestedVelocity, out this.owner.velocity);
                this.addJumpImpulse(_jumpSpeed, ref this.owner.velocity);

                this.states.fall.gravityMultiplier = _gravityMultiplier;
                this.states.fall.isJump = true;
                this.states.fall.stateToResume = this;
                this.states.current = this.states.fall;
            }
            private void transferVelocity(float _dt, Vector2 _requestedVelocity, out Vector2 _velocity)
            {
                _velocity = _requestedVelocity;
            }
            private void addJumpImpulse(float _jumpSpeed, ref Vector2 _velocity)
            {
                Vector2 surfaceUp = this.transform2D.up;
                Vector2 up = Vector2.up.lerpDirection(surfaceUp, this.states.idle.jumpSlopeInfluence);
                _velocity = _velocity + up * _jumpSpeed;
            }

            /// <summary>
            /// Reached only from the owner's handler, which accepts it while the crawler is idle.
            /// </summary>
            internal void onEvent(CrawlerMoveInFrontOfPlayerEvent _event)
            {
                this.states.current = this.states.moveInFrontofPlayer;
            }

            internal void onEvent(CrawlerKeepMovingEvent _event)
            {
                this.keepMoving = true;
            }
        }
        #endregion

        #region teleport

        /// <summary>
        /// Moves the crawler from one teleport to another. The update places it and then
        /// tryStickGround replaces the current state directly with idle or fall.
        /// </summary>
        [Serializable]
        protected class StateTeleport : State
        {
            public CrawlerTeleport from { get; set; }
            public CrawlerTeleport to { get; set; }

            public override void onStateEnter()
            {
                base.onStateEnter();
                this.owner.stick.unstick();
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // The crawler is reparented under the destination's RenderSlicePage when it
                // differs from the current one.
                RenderSlicePage currentSlice = this.to.getComponentInAncestors<RenderSlicePage>();
                RenderSlicePage oldSlice = this.owner.getComponentInAncestors<RenderSlicePage>();
                if (oldSlice != currentSlice)
                {
                    this.owner.transform.parent = currentSlice.transform;
                }

                // Keeps the crawler's depth offset relative to the source teleport.
                float z = this.owner.transform.positionZ() - this.from.transform.positionZ();

                this.owner.transform.position = this.to.transform.position + new Vector3(0,0,z);
                this.owner.tryStickGround();
            }
        }
        #endregion

        #region egg born

        /// <summary>
        /// Birth from an egg. It snaps to the floor within 10 units below and plays the spawn
        /// animation, whose exit moves to idle, or goes to idle at once when instant.
        /// </summary>
        [Serializable]
        protected class StateEggBorn : State
        {
            public struct Params
            {
                public bool instant;
                public void reset()
                {
                    this.instant = false;
                }
            }
            public Params param;

            public override void onStateEnter()
            {
                base.onStateEnter();
                // The archive is written on entry, before the state changes again.
                this.owner.writeArchive();

                Vector2 pos = this.transform2D.position;
                Vector2 dir = -Vector2.up;
                ShapeCastResult castResult = this.stick.shapeCastEdge(pos, pos + dir * 10, EdgeType.Floor, true);
                if (castResult.success)
                {
                    this.stick.stick(castResult);
                    this.stick.updateTransform(false);
                }

                if (!this.param.instant)
                {
                    this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.eggSpawn);
                    return;
                }
                // Nested transition from inside onStateEnter. The exit handler resets the param,
                // so instant only applies once.
                this.states.current = this.states.idle;
            }

            public override void onStateExit()
            {
                base.onStateExit();
                this.param.reset();
            }
        }
        #endregion
        
        #region spawner
        /// <summary>
        /// Moves up by one diameter, then tryStickGround replaces this state with idle or fall
        /// through setFirstState.
        /// </summary>
        [Serializable]
        protected class StateGetOutGround : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.transform2D.position += new Vector2(0, this.stick.radius * 2);
                this.owner.tryStickGround();
            }
        }
        #endregion

        #region spawner
        /// <summary>
        /// Crawler waiting in a ground hole. The event handlers stick it to the floor under the
        /// spawn point, and the hole animation triggers control its appearance.
        /// </summary>
        [Serializable]
        protected class StateInsideGroundSpawner : State
        {
            /// <summary>
            /// The body goes back to Idle and pending triggers are cleared before the hole appears,
            /// so a reused crawler does not keep an old inflate or explode.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.owner.goToBodyState(BodyState.Idle);
                this.owner.animatorParameterBody.resetAllTriggers();
                this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.holeAppear);
                this.owner.setVisible(true);
                this.owner.characterShadowVisible(false);
            }

            /// <summary>
            /// Casts from 2 above the event's position down to 8 below it, then sticks and changes
            /// state, whichever state it was in.
            /// </summary>
            internal void onEvent(CrawlerInGroundSpawnerEvent _event)
            {
                this.owner.stick.unstick();
                Vector2 castPos = (Vector2)_event.castPosition + Vector2.up * 2;
                ShapeCastResult castResult = this.owner.stick.shapeCastEdge(
                    castPos,
                    castPos - Vector2.up * 10,
                    EdgeType.Floor,
                    true
                );
                
                this.stick.stick(castResult);
                this.stick.updateTransform(false);
                this.states.current = this.states.insideGroundSpawner;
            }

            /// <summary>
            /// Only plays the hole-disappear trigger while inside the spawner; the next state is
            /// left to the animator.
            /// </summary>
            internal void onEvent(CrawlerGoOutsideGroundSpawnerEvent _event)
            {
                if (this.states.current != this.states.insideGroundSpawner) { return; }
                this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.holeDisappear);
            }
        }
        #endregion
        
        #region kill

        /// <summary>
        /// Terminal state. It hides the crawler, deflates its body and raises onConsumed once after
        /// a delay; writeArchive records it as Dead.
        /// </summary>
        [Serializable]
        protected class StateConsumed : State
        {
            public struct Params
            {
                public bool instant;
                public void reset()
                {
                    this.instant = false;
                }
            }
            public Params param;
            
            private const float consumedCallbackDelay = 2f;
            private bool callbackDone;
            private float timeLeftBeforeCallback;
            
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.owner.characterShadowVisible(false);
                this.callbackDone = false;
                // Instant starts the timer at 0, so the callback fires on the first update (0 - dt
                // < 0). Otherwise it fires on the first update after 2 s have passed.
                this.timeLeftBeforeCallback = this.param.instant ? 0f : consumedCallbackDelay;
                this.owner.goToBodyState(CrawlerController.BodyState.Idle);
                this.owner.setVisible(false);
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                this.param.reset();
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                
                // The flag makes the callback fire only once per visit.
                if (this.callbackDone) { return; }
                this.timeLeftBeforeCallback -= _dt;
                if (this.timeLeftBeforeCallback < 0)
                {
                    this.callbackDone = true;
                    if (this.owner.onConsumed != null)
                    {
                        this.owner.onConsumed(this.owner);
                    }
                }
            }
        }
        #endregion
        
        #region swim

        /// <summary>
        /// Swimming on water. It lowers a visual transform by 0.5 and plays the ice feedback
        /// whenever the stuck edge turns to ice.
        /// </summary>
        [Serializable]
        protected class StateSwim : State
        {
            public Transform swimSurfaceTransformToOffset;
            private Vector3 offsetInit;
            private bool frozen;
            float buoyancyOffset;
            public override void onStateEnter()
            {
                base.onStateEnter();
                // The resting local position is captured on every entry, and exit puts it back by
                // applying a zero offset.
                this.offsetInit = this.swimSurfaceTransformToOffset.localPosition;
                this.buoyancyOffset = -0.5f;
                this.applyOffset();
                this.owner.feedbackPlayer.play(Feedback.bank.crawler.swim);
            }

            public override void onStateExit()
            {
                base.onStateExit();
                this.owner.feedbackPlayer.stop(Feedback.bank.crawler.iceBuoyancy);
                this.buoyancyOffset = 0;
                this.applyOffset();
                this.owner.feedbackPlayer.stop(Feedback.bank.crawler.swim);
            }

            private void applyOffset()
            {
                Vector3 pos = this.offsetInit;
                pos.y += this.buoyancyOffset;
                this.swimSurfaceTransformToOffset.localPosition = pos;
            }

            /// <summary>
            /// frozen follows the stuck edge's material: ice starts the ice feedback and water
            /// stops it.
            /// </summary>
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                
                // become frozen
                if (!this.frozen)
                {
                    if (this.owner.isStickingOnIce)
                    {
                        this.frozen = true;
                        this.owner.feedbackPlayer.play(Feedback.bank.crawler.iceBuoyancy);
                    }
                }
                else
                {
                    if (this.frozen)
                    {
                        if (this.owner.isStickingOnWater)
                        {
                            this.frozen = false;
                            this.owner.feedbackPlayer.stop(Feedback.bank.crawler.iceBuoyancy);
                        }
                    }
                }
            }
        }
        #endregion
        
        #region drown

        /// <summary>
        /// Same callback as seeding, then drown feedback, then the GameObject is deactivated during
        /// the transition into this state.
        /// </summary>
        [Serializable]
        protected class StateDrown : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                if (this.owner.onSeed != null)
                {
                    this.owner.onSeed(this.owner);
                }
                this.owner.feedbackPlayer.play(Feedback.bank.crawler.drown);
                this.owner.gameObject.SetActive(false);
            }
        }
        #endregion
        
        #region fly

        /// <summary>
        /// Pine seed flight. Sub-states take it from a curve-driven takeoff, a climb to
        /// flyingDistanceToFloor above the ground and wind lifts or a wind helper path, to
        /// hovering; a timer or a yap leads to a dash that hands over to StateDashDown. Horizontal
        /// flee movement is added on top of every sub-state.
        /// </summary>
        [Serializable]
        protected class StateFly : State
        {
            private enum FlyState
            {
                Invalid,
                TakeOffIn,
                TakeOff,
                TakeOffOut,
                TakeAltitudeWithWind,
                ReturnToFlyingAltitude,
                Flying,
                FlyingFollowingHelperPath,
                DashIn,
                DashDown,
            }

            [Header("time")]
            public bool useTimeLimit;

            /// <summary>
            /// Start value of the countdown to an automatic dash. It is only counted down when
            /// useTimeLimit is set, and it is refilled on takeoff and while in wind.
            /// </summary>
            public float timeBeforeDashDown = 7f;
            private float currentAnimLenght;
            private float currentSubstateTimer;
            private bool needToSetInitialPos;
            private Vector2 initialSubstatePos;

            [Header("speed")]
            public float takeOffSpeed = 1f;
            public float inWindSpeed = 1f;
            public float moveSpeedMin = 1f;
            public float moveSpeedMax = 1f;
            public float accelerationSmoothSpeed = 1f;
            public float decelerationSmoothSpeed = 1f;

            [Header("distance")] 
            public float flyingDistanceToFloor = 3f;

            [Header("flying oscillation")]
            public float oscilationSpeedMult;
            public float oscilationSizeMult;

            [Serializable]
            public class MoveOnPlayerDist
            {
                public float min = 5;
                public float max = 10;
            }

            public MoveOnPlayerDist moveOnPlayerDist;
            
            /// <summary>
            /// Each clip is compared with the clip currently playing on the body animator. While it
            /// plays, the paired curve gives the vertical offset over normalized clip time.
            /// </summary>
            public AnimationClip takeOffInClip;
            public AnimationCurve curveTakeoffIn;
            public AnimationClip takeOffOutClip;
            public AnimationCurve curveTakeoffOut;
            public AnimationClip dashInClip;
            public AnimationCurve curveDashIn;

            private float speed;
            private float maxSpeed;
            private float targetSpeedFactor = 1f;

            private float targetAltitude;
            private float altitude;
            private float timeLeftBeforeDashDown;
            private float targetYinWind;

            private CinematicPath windFlyHelperPath;
            private float windFlyDistance;
            private Vector2 windFlyOffset;
            
            private Vector2 takeOffPosition;
            private FlyState flyState;

            private bool move;
            private bool moveForward;
            private bool tutorialAvoidMove;

            /// <summary>
            /// Same-state calls are ignored. Exit work runs for the old sub-state and entry work
            /// for the new one.
            /// </summary>
            private void goToState(FlyState _state)
            {
                if (this.flyState == _state) { return; }
                FlyState oldFlyState = this.flyState;
                this.flyState = _state;
                switch (oldFlyState)
                {
                    case FlyState.FlyingFollowingHelperPath:
                        this.windFlyHelperPath = null;
                        break;
                }
                switch (this.flyState)
                {   
                    // Records the closest distance along the helper path and the crawler's offset
                    // from it. The offset then decays each frame so the crawler eases onto the
                    // path instead of snapping.
                    case FlyState.FlyingFollowingHelperPath:
                        this.owner.animatorParameterBody.setBool(AnimatorParametersBody.reachAltitudeBool, true);
                        this.targetAltitude = this.flyingDistanceToFloor;
                        this.stick.unstick();
                        this.currentSubstateTimer = 0;
                        this.windFlyHelperPath = this.owner.overlappingWind.windFlyHelper;
                        this.windFlyDistance = this.windFlyHelperPath.getClosestDistance(this.owner.transform2D.position);
                        this.windFlyOffset = this.owner.transform2D.position 
                                             - (Vector2)this.windFlyHelperPath.getWorldPosAtDistance(this.windFlyDistance);
                        break;
                    // Unsticks, plays the flight feedback and the fly trigger, and waits for the
                    // TakeOffIn animator state to exit.
                    case FlyState.TakeOffIn:
                        this.stick.unstick();
                        this.owner.feedbackPlayer.play(Feedback.bank.crawler.fly);
                        this.owner.animatorParameterBody.setBool(AnimatorParametersBody.reachAltitudeBool, false);
                        this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.fly);
                        this.owner.isWatingTakeOffIn = true;
                        this.currentSubstateTimer = 0;
                        this.initialSubstatePos = this.transform2D.position;
                        break;
                    // Refills the dash countdown at takeoff.
                    case FlyState.TakeOff:
                        this.timeLeftBeforeDashDown = this.timeBeforeDashDown;
                        this.targetAltitude = this.flyingDistanceToFloor;
                        break;
                    case FlyState.TakeOffOut:
                        this.owner.animatorParameterBody.setBool(AnimatorParametersBody.reachAltitudeBool, true);
                        this.owner.isWatingTakeOffOut = true;
                        this.currentSubstateTimer = 0;
                        this.initialSubstatePos = this.transform2D.position;
                        break;
                    case FlyState.Flying:
                        this.owner.animatorParameterBody.setBool(AnimatorParametersBody.reachAltitudeBool, true);
                        this.currentSubstateTimer = 0;
                        break;
                    // Target height is the last point of the wind spline plus 1.5 radii.
                    case FlyState.TakeAltitudeWithWind:
                        Ribbon ribbon = this.owner.overlappingWind.spline;
                        Vector3 pEnd = ribbon.transform.TransformPoint(ribbon.getPosAtDistance(ribbon.totalLength));
                        this.targetYinWind = pEnd.y + this.stick.radius * 1.5f;
                        break;
                    case FlyState.DashIn:
                        this.owner.animatorParameterBody.setBool(AnimatorParametersBody.reachAltitudeBool, true);
                        this.owner.feedbackPlayer.stop(Feedback.bank.crawler.fly);
                        this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.dash);
                        this.owner.isWatingDashIn = true;
                        this.currentSubstateTimer = 0;
                        this.needToSetInitialPos = true;
                        break;
                    // Hands control to StateDashDown through a nested transition.
                    case FlyState.DashDown:
                        this.owner.animatorParameterBody.setBool(AnimatorParametersBody.reachAltitudeBool, true);
                        this.flyState = FlyState.DashDown;
                        this.speed = 0;
                        this.states.current = this.states.dashDown;
                        break;
                }
            }

            public override void onStateEnter()
            {
                base.onStateEnter();
                // Takeoff y is the ground reference when the floor cast below finds nothing.
                this.takeOffPosition = this.owner.transform.position2d();
                this.tutorialAvoidMove = this.owner.hasGameplayFlag(GameplayFlag.TutorialSeed);
                this.goToState(FlyState.TakeOffIn);
            }
            public override void onStateExit()
            {
                base.onStateExit();
                this.speed = 0;
                this.maxSpeed = 0;
                this.altitude = 0;
            }

            private bool isInWind { 
                get { return this.owner.overlappingWind != null && this.owner.overlappingWind.power > 0; }
            }
            /// <summary>
            /// Needs a wind with positive power and a helper path; the path then takes over the
            /// flight.
            /// </summary>
            private bool isInWindWithHelper { 
                get { return this.isInWind && this.owner.overlappingWind.windFlyHelper; }
            }
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                if (this.isInWindWithHelper)
                {
                    this.goToState(FlyState.FlyingFollowingHelperPath);
                }
                
                Vector2 pos = this.owner.transform.position2d();

                // Altitude is measured from the floor up to 100 units below, or from the takeoff
                // height if no floor is found.
                ShapeCastResult castResult = this.stick.shapeCastEdge(pos, pos + Vector2.down * 100, EdgeType.Floor, true);
                float posSideY = castResult.success ? castResult.posAtTOI.y : this.takeOffPosition.y;
                
                this.altitude = pos.y - posSideY;

                this.maxSpeed = this.owner.bodyState == BodyState.ReadyToExplode ? this.moveSpeedMin : this.moveSpeedMax;
                
                Vector2 playerPos = Manager.main.player.transform.position2d();
                Vector2 pPos = this.owner.transform.position2d();
                Vector2 dist = pPos - playerPos;
                // Same flee hysteresis as on the ground: start within min horizontally, continue
                // within max. Tutorial seed crawlers never move.
                this.moveForward = dist.x > 0;
                if (this.tutorialAvoidMove)
                {
                    this.move = false;
                }
                else if (this.move)
                {
                    this.move = Mathf.Abs(dist.x) < this.moveOnPlayerDist.max;
                }
                else
                {
                    this.move = Mathf.Abs(dist.x) < this.moveOnPlayerDist.min;
                }
                
                if (this.move) // move close
                {
                    Vector2 dir = (this.moveForward ? Vector2.right : Vector2.left);
                    Vector2 moveFwdTest = pPos + dir * 3f;
                    // A wall within 3 units in the flee direction cancels the move.
                    ShapeCastResult castResult2 = this.stick.shapeCastEdge(pPos, moveFwdTest, EdgeType.Wall, true);
                    if (castResult2.success) 
                    { this.move = false; }
                }

                // The move decision eases a speed factor toward 1 or 0 rather than switching speed
                // at once.
                if (this.move)
                {
                    this.targetSpeedFactor = this.targetSpeedFactor.interpolateTo(1, _dt, 10);
                }
                else
                {
                    this.targetSpeedFactor = this.targetSpeedFactor.interpolateTo(0, _dt, 10);
                }
                
                switch (this.flyState)
                {
                    // Advances along the path at maxSpeed, with the position clamped to the path
                    // length. Past the end the crawler switches to normal flying.
                    case FlyState.FlyingFollowingHelperPath:
                        this.move = false;
                        this.currentSubstateTimer += _dt;
                        this.windFlyDistance += _dt * this.maxSpeed;
                        float clampedDistance = Mathf.Clamp(this.windFlyDistance, 0, this.windFlyHelperPath.ribbon.totalLength);
                        this.windFlyOffset = this.windFlyOffset.interpolateTo(Vector2.zero, _dt, 2f);
                        pos = (Vector2)this.windFlyHelperPath.getWorldPosAtDistance(clampedDistance) + this.windFlyOffset;
                        if (this.windFlyDistance > this.windFlyHelperPath.ribbon.totalLength)
                        {
                            this.goToState(FlyState.Flying);
                        }
                        break;
                    case FlyState.TakeOffIn:
                        if (!this.owner.isWatingTakeOffIn)
                        {
                            this.goToState(FlyState.TakeOff);
                        }
                        // Position follows the takeoff curve only while the takeoff clip plays on
                        // the queried animator layer. Time is normalized by clip length: for a 0.5
                        // s clip, 0.25 s in evaluates the curve at 0.5.
                        if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6).Length > 0 &&
                            this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[0].clip == this.takeOffInClip)
                        {

                            this.currentAnimLenght = this.takeOffInClip.length;
                            pos = new Vector2(this.transform2D.position.x, this.initialSubstatePos.y)
                                + new Vector2(0, this.curveTakeoffIn.Evaluate(Mathf.Clamp01(this.currentSubstateTimer / this.currentAnimLenght)));
                            this.currentSubstateTimer += _dt;
                        }
                        break;
                    // Climbs at constant takeOffSpeed toward the higher of floor+target and
                    // takeoff+target, and moves on once the altitude is within 0.15 of the target.
                    // For example, floor 0, takeoff y 0, target 3 and y 1 give an upward step of
                    // takeOffSpeed*dt.
                    case FlyState.TakeOff:
                        float floorPosY = posSideY + this.targetAltitude;
                        float takeOffPosY = this.takeOffPosition.y + this.targetAltitude;
                        float moreHigh = Mathf.Max(takeOffPosY, floorPosY);
                        pos.y += Mathf.Sign(moreHigh - pos.y) * this.takeOffSpeed * _dt;
                        if (this.altitude.approx(this.targetAltitude, 0.15f))
                        {
                            this.goToState(this.isInWind ? FlyState.TakeAltitudeWithWind : FlyState.TakeOffOut);
                        }
                        break;
                    case FlyState.TakeOffOut:
                        if (!this.owner.isWatingTakeOffOut)
                        {
                            this.goToState(FlyState.Flying);
                        }
                        if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6).Length > 0 &&
                            this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[0].clip == this.takeOffOutClip)
                        {
                            this.currentAnimLenght = this.takeOffOutClip.length;
                            pos = new Vector2(this.transform2D.position.x, this.initialSubstatePos.y)
                                + new Vector2(0, this.curveTakeoffOut.Evaluate(Mathf.Clamp01(this.currentSubstateTimer / this.currentAnimLenght)));
                            this.currentSubstateTimer += _dt;
                        }
                        break;
                    case FlyState.Flying:
                        floorPosY = posSideY + this.targetAltitude;
                        float limitY = floorPosY;
                        // Hover eases toward floor+target plus a sine bob scaled by the
                        // oscillation multipliers.
                        pos.y = pos.y.interpolateTo(limitY + Mathf.Sin(this.currentSubstateTimer * this.oscilationSpeedMult) * this.oscilationSizeMult, _dt, 2);
                        // Wind resets the takeoff reference to the current position and starts a
                        // lift.
                        if (this.isInWind)
                        {
                            this.takeOffPosition = this.owner.transform.position2d();
                            this.goToState(FlyState.TakeAltitudeWithWind);
                        }
                        this.currentSubstateTimer += _dt;
                        break;
                    case FlyState.ReturnToFlyingAltitude:
                        float altitudeY = posSideY + this.targetAltitude;
                        float finalAltitude = altitudeY;
                        pos.y = pos.y.interpolateTo(finalAltitude, _dt, 1f);
                        if (this.altitude.approx(this.targetAltitude, 0.1f))
                        {
                            this.goToState(FlyState.Flying);
                        }
                        break;
                    // The dash countdown is refilled while a wind overlaps, so a crawler rising in
                    // wind does not dash.
                    case FlyState.TakeAltitudeWithWind:
                        if (this.owner.overlappingWind)
                        {
                            this.timeLeftBeforeDashDown = this.timeBeforeDashDown;
                        }
                        
                        pos.y = pos.y.interpolateTo(this.targetYinWind, _dt, this.inWindSpeed);
                        if (pos.y.approx(this.targetYinWind, 0.1f))
                        {
                            this.goToState(FlyState.ReturnToFlyingAltitude);
                        }
                        break;
                    // The start position is captured on the first frame the dash-in clip plays,
                    // because the clip may start a few frames after the trigger.
                    case FlyState.DashIn:
                        if (!this.owner.isWatingDashIn)
                        {
                            this.goToState(FlyState.DashDown);
                        }
                        
                        this.move = false;
                        if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6).Length > 0 
                            && this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[0].clip == this.dashInClip)
                        {
                            if (this.needToSetInitialPos)
                            {
                                this.initialSubstatePos = this.transform2D.position;
                                this.needToSetInitialPos = false;
                            }
                            this.currentAnimLenght = this.dashInClip.length;
                            pos = new Vector2(this.transform2D.position.x, this.initialSubstatePos.y)
                                  + new Vector2(0, this.curveDashIn.Evaluate(Mathf.Clamp01(this.currentSubstateTimer / this.currentAnimLenght)));
                            this.currentSubstateTimer += _dt;
                        }
                        break;
                }
                
                // move
                float targetSpeed = this.move ? (this.moveForward ? this.maxSpeed : -this.maxSpeed) : 0f;
                // Same acceleration test as the idle state. Speed eases with interpolateTo and
                // only x is changed, after the sub-state has set y.
                targetSpeed *= this.targetSpeedFactor;
                bool useAccelSmooth = this.speed > 0.001f && targetSpeed > this.speed
                    || this.speed < 0.001f && -targetSpeed > -this.speed;
                float smoothFactor = useAccelSmooth ? this.accelerationSmoothSpeed : this.decelerationSmoothSpeed;

                this.speed = this.speed.interpolateTo(targetSpeed, _dt, smoothFactor);
                float diff = this.speed * _dt;
                pos += diff * Vector2.right;
                
                this.transform2D.position = pos;
                this.transform2D.up = Vector2.up;
                
                // The countdown only runs with useTimeLimit. On expiry it requests DashIn every
                // frame, and calls after the first have no effect.
                if (this.useTimeLimit)
                {
                    // update dash down timer
                    this.timeLeftBeforeDashDown -= _dt;

                    if (this.timeLeftBeforeDashDown < 0f)
                    {
                        this.goToState(FlyState.DashIn);
                    }
                }
            }


            /// <summary>
            /// Yaps are ignored during TakeOffIn and during TakeOff below 20% of the flying height.
            /// With a height of 3, the crawler must be at least 0.6 up.
            /// </summary>
            public void onEvent(FullscreenYapStim _stim)
            {
                if (this.flyState == FlyState.TakeOffIn)           { return; }
                if (this.flyState == FlyState.TakeOff 
                    && this.altitude < this.flyingDistanceToFloor * 0.2f) { return; } // can't dash if the takeoff hasn't taken off
                    
                this.goToState(FlyState.DashIn);
            }
        }
        #endregion
        
        #region dashDown

        /// <summary>
        /// Straight downward dash. It casts the floor each frame, breaks breakable floors and keeps
        /// falling through them with a bounce animation, or lands and bounces up before going idle;
        /// a pending pine compost during DashUp turns it into seeding.
        /// </summary>
        [Serializable]
        protected class StateDashDown : State
        {
            private enum DashState
            {
                CastFloor,
                DashHitGround,
                DashUp,
                DashOut,
                ReturnToIdle
            }

            /// <summary>
            /// The state to go to after the hit-ground animation: CastFloor after breaking through,
            /// DashUp after landing on solid ground.
            /// </summary>
            private DashState dashState, dashStateAfterHitGround;
            /// <summary>
            /// Stored by onEvent while dashing and read in DashUp.
            /// </summary>
            private CompostEvent compostEvent;
            // do not collide with previously hit object
            private FarseerPhysics.Dynamics.Fixture ignoreFixture;

            public float speed = 10;
            /// <summary>
            /// Chooses between the breakable and floor hit curves.
            /// </summary>
            public bool isHittingBreakable;
            
            private float currentAnimLenght;
            private float currentSubstateTimer;
            
            private Vector2 initialSubstatePos;

            private bool isPrevAnimDashUp;
            
            public AnimationClip hitGroundClip;
            public AnimationCurve curveHitFloor;
            public AnimationCurve curveHitBreakable;
            
            public AnimationClip doubleDashClip;
            public AnimationCurve curveDoubleDash;
            
            public AnimationClip dashUpClip;
            public AnimationCurve curveDashUp;
            
            public AnimationClip landClip;
            public AnimationCurve curveland;

            /// <summary>
            /// Starts in CastFloor. An exit from a previous visit leaves dashState as it was, and
            /// when it was already CastFloor the goToState call does nothing.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.goToState(DashState.CastFloor);
                this.owner.stick.unstick();
            }

            public override void onStateExit()
            {
                base.onStateExit();
                this.compostEvent = null;
                this.ignoreFixture = null;
            }

            private void goToState(DashState _state)
            {
                // The old value is read before the comparison, because CastFloor entry checks
                // whether it came from DashHitGround.
                DashState oldDashState = this.dashState;
                if (this.dashState == _state) { return; }
                this.dashState = _state;

                switch (this.dashState)
                {
                    case DashState.DashHitGround:
                        this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.dashHitGround);
                        this.owner.isWatingDashHitGround = true;
                        this.currentSubstateTimer = 0;
                        // After a landing the stick gives the base position; after a break-through
                        // the crawler is not stuck, so the transform position is used.
                        this.initialSubstatePos = this.dashStateAfterHitGround != DashState.CastFloor
                                                      ? this.stick.computePos()
                                                      : this.transform2D.position;
                        break;
                    case DashState.DashUp:
                        this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.dashBounce);
                        this.currentSubstateTimer = 0;
                        this.initialSubstatePos = this.transform2D.position;
                        break;
                    // Coming back to CastFloor from a hit means a break-through. It plays the
                    // dash-again bump and holds casting until the animator clears the bump flag.
                    case DashState.CastFloor:
                        if (oldDashState == DashState.DashHitGround)
                        {
                            this.owner.isWatingDoubleDashBump = true;
                            this.owner.animatorParameterBody.setTrigger(AnimatorParametersBody.dashAgain);
                            this.currentSubstateTimer = 0;
                            this.initialSubstatePos = this.transform2D.position;
                            this.isPrevAnimDashUp = true;
                        }
                        break;
                }
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                switch (this.dashState)
                {
                    case DashState.CastFloor:
                        // During the bump the position follows the double dash curve and no
                        // casting happens.
                        if (this.owner.isWatingDoubleDashBump)
                        {
                            if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6).Length > 0 &&
                                this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[0].clip == this.doubleDashClip)
                            {
                                this.currentAnimLenght = this.doubleDashClip.length;
                                this.owner.transform.position2d(this.initialSubstatePos 
                                                                + new Vector2(0, this.curveDoubleDash.Evaluate(this.currentSubstateTimer / this.currentAnimLenght)));
                                this.currentSubstateTimer += _dt;
                            }
                        }
                        else
                        {
                            // Moves speed times the frame time downward each frame. With speed 10
                            // and 0.02 s, the cast covers 0.2 units.
                            float dist = this.speed * Time.deltaTime;
                            Vector2 dir = Vector2.down;
                            Vector2 pos = this.owner.transform.position2d();
                            Vector2 castEnd = pos + dir * dist;
                            ShapeCastResult castResult = this.stick.shapeCastEdge(
                                pos, 
                                castEnd, 
                                EdgeType.Floor,
                                true,
                                this.ignoreFixture
                            );
                            if (castResult.success)
                            {
                                // Breakable protocol: a BreakQuery asks the hit object, and only
                                // an accepted query is followed by a BreakEvent.
                                GameObject colliderObj = castResult.fixture.owner.gameObject;
                                BreakQuery castBreakable = new BreakQuery();
                                castBreakable.queryOneshotBreak = false;
                                castBreakable.sender = this.owner;
                                colliderObj.sendEvent(castBreakable);
                                if (castBreakable.acceptQuery == BreakQuery.QueryMode.Accept)
                                {
                                    BreakEvent breakAndNotify = new BreakEvent();
                                    breakAndNotify.sender = this.owner;
                                    colliderObj.sendEvent(breakAndNotify);
                                    this.isHittingBreakable = true;

                                    // If the object breaks, its fixture is ignored from now on and
                                    // the crawler moves on to the cast end and keeps dashing after
                                    // the hit animation.
                                    if (castBreakable.willBreak)
                                    {
                                        this.ignoreFixture = castResult.fixture;
                                        this.owner.transform.position2d(castEnd);
                                        this.owner.feedbackPlayer.play(Feedback.bank.crawler.dashandBreak);
                                        this.dashStateAfterHitGround = DashState.CastFloor;
                                        this.goToState(DashState.DashHitGround);
                                    }
                                    else
                                    {
                                        // Accepted but not broken counts as a landing, like a
                                        // normal floor.
                                        this.owner.transform.position2d(castResult.posAtTOI);

                                        this.owner.stick.stick(castResult);
                                        this.owner.feedbackPlayer.play(Feedback.bank.crawler.dashNoEffect);
                                        this.dashStateAfterHitGround = DashState.DashUp;
                                        this.goToState(DashState.DashHitGround);
                                    }
                                }
                                else
                                {
                                    this.owner.transform.position2d(castResult.posAtTOI);

                                    this.isHittingBreakable = false;
                                    this.owner.stick.stick(castResult);
                                    this.owner.feedbackPlayer.play(Feedback.bank.crawler.dashNoEffect);
                                    this.dashStateAfterHitGround = DashState.DashUp;
                                    this.goToState(DashState.DashHitGround);
                                }
                            }
                            else
                            {
                                // No hit: the crawler moves the full step.
                                this.owner.transform.position2d(castEnd);
                            }
                        }
                        break;
                    case DashState.DashHitGround:
                        // Exit from the hit animation, through the cleared flag, chooses the next
                        // dash state.
                        if (!this.owner.isWatingDashHitGround)
                        {
                            this.goToState(this.dashStateAfterHitGround );
                        }

                        // After a landing the base position follows the stuck edge every frame, in
                        // case the floor moves.
                        if (this.dashStateAfterHitGround != DashState.CastFloor)
                        {
                            this.updateStickPos();
                        }
                        // The hit clip is matched in either of the first two clip slots, to cover
                        // blends between clips.
                        if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6).Length > 0 
                                && this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[0].clip == this.hitGroundClip
                            || this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6).Length > 1
                                && this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[1].clip == this.hitGroundClip)
                        {
                            this.currentAnimLenght = this.hitGroundClip.length;
                            this.owner.transform2D.position = this.initialSubstatePos + 
                                                              (this.isHittingBreakable 
                                                                  ? new Vector2(0, this.curveHitBreakable.Evaluate(this.currentSubstateTimer / this.currentAnimLenght))
                                                                  : new Vector2(0, this.curveHitFloor.Evaluate(this.currentSubstateTimer / this.currentAnimLenght)));
                            this.currentSubstateTimer += _dt;
                        }
                        break;
                    case DashState.DashUp:
                        // A compost received during the dash is queried once. On acceptance the
                        // crawler plants, and either way the event is dropped.
                        if (this.compostEvent != null)
                        {
                            SeedQueryEvent queryData = new SeedQueryEvent();
                            queryData.sender = this.owner;
                            this.compostEvent.sender.gameObject.sendEvent(queryData);
                            if (queryData.queryAccepted)
                            {
                                this.states.seedCompost.param.compostEvent = this.compostEvent;
                                this.states.current = this.states.seedCompost;
                            }
                            this.compostEvent = null;
                        }
                        
                        if (this.states.current != this.states.seedCompost)
                        {
                            this.updateStickPos();

                            // Dash-up and land clips each drive the vertical offset from the stuck
                            // base. The timer restarts when the land clip first appears.
                            if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6).Length > 0)
                            {
                                if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[0].clip == this.dashUpClip)
                                {
                                    this.currentAnimLenght = this.doubleDashClip.length;
                                    this.isPrevAnimDashUp = true;
                                    this.owner.transform2D.position = this.initialSubstatePos +
                                                                      new Vector2(0, this.curveDashUp.Evaluate(this.currentSubstateTimer / this.currentAnimLenght));
                                }

                                else if (this.owner.animatorParameterBody.animator.GetCurrentAnimatorClipInfo(6)[0].clip == this.landClip)
                                {
                                    if (this.isPrevAnimDashUp)
                                    {
                                        this.currentSubstateTimer = 0;
                                        this.isPrevAnimDashUp = false;
                                    }
                                    this.currentAnimLenght = this.landClip.length;
                                    this.owner.transform2D.position = this.initialSubstatePos +
                                                                      new Vector2(0, this.curveland.Evaluate(this.currentSubstateTimer / this.currentAnimLenght));
                                }

                                this.currentSubstateTimer += _dt;
                            }
                            else
                            {
                                // Once no clip plays on the layer and the land part has run, the
                                // crawler snaps to its base and goes idle.
                                if (!this.isPrevAnimDashUp && this.currentSubstateTimer > 0)
                                {
                                    this.owner.transform2D.position = this.initialSubstatePos;
                                    this.states.current = this.states.idle;
                                }
                            }
                        }
                        break;
                }
            }
            
            /// <summary>
            /// Refreshes the stick transform and re-reads the base position from it.
            /// </summary>
            private void updateStickPos()
            {
                this.owner.stick.updateTransform(true);
                this.initialSubstatePos = this.owner.stick.computePos();
            }

            /// <summary>
            /// Only pine seed crawlers accept composts while dashing.
            /// </summary>
            public void onEvent(CompostEvent _event)
            {
                if (!this.owner.hasPower(CrawlerController.Power.PineSeed)) { return; }
                this.compostEvent = _event;
            }
        }
        #endregion
        
        #region invisible

        /// <summary>
        /// Hides the crawler for good by deactivating it. writeArchive records it as Dead.
        /// </summary>
        [Serializable]
        protected class StateInvisible : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                this.owner.characterShadowVisible(false);
                this.owner.gameObject.SetActive(false);
            }
        }
        #endregion
        
        #region jumpOnTrunk

        /// <summary>
        /// Jump onto a trunk target along a Bezier curve with an eased rotation. On arrival it
        /// parents the crawler to the target and stays on it until another state is set; exit
        /// restores the original parent.
        /// </summary>
        [Serializable]
        protected class StateJumpOnTrunk : State
        {
            public enum States
            {
                MoveToTarget,
                OnTarget,
            }

            /// <summary>
            /// Maps normalized jump time to the fraction of rotation applied.
            /// </summary>
            public AnimationCurve rotationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

            public Transform target;

            public float speed;
            float targetRotation;
            float currentRot;
            float deltaRot;

            Bezier43 path;
            float jumpTimer;
            float jumpDuration;

            Vector3 from;
            Vector3 upFrom;
            States state;

            private Transform parentRestoreOnExit;

            /// <summary>
            /// The parent is saved so exit can restore it after the crawler has been parented to
            /// the trunk.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();

                this.parentRestoreOnExit = this.owner.transform.parent;

                this.from = this.owner.transform.position;
                this.upFrom = this.owner.transform.up;
                Vector3 dest = this.target.position;
                Vector3 upDest = -this.target.up;
                // The path leaves along the crawler's up and arrives along the opposite of the
                // target's up.
                this.path = Bezier43.fromPointsAnDir(this.from, this.upFrom, dest, upDest);

                this.jumpTimer = 0f;
                // Duration is the path length, estimated from 8 samples, divided by speed. For
                // example, length 4 at speed 8 takes 0.5 s.
                this.jumpDuration = this.path.evaluateLength(8) / this.speed;

                // Angles are brought into (-180, 180]. The difference is wrapped again when it
                // exceeds 180.
                this.targetRotation = target.transform.rotation.eulerAngles.z % 360;
                if (targetRotation > 180f) { targetRotation -= 360f; }

                this.currentRot = owner.transform.rotation.eulerAngles.z % 360;
                if (currentRot > 180f) { currentRot -= 360f; }

                this.deltaRot = targetRotation - currentRot;
                if (deltaRot > 180f) { deltaRot -= 360; }

                this.owner.feedbackPlayer.play(Feedback.bank.crawler.jump);
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                switch (this.state)
                {
                    case States.MoveToTarget:
                        Vector3 dest = this.target.position;
                        Vector3 upDest = -this.target.up;
                        // The path is rebuilt every frame from the original start, so a moving
                        // target is followed.
                        this.path = Bezier43.fromPointsAnDir(this.from, this.upFrom, dest, upDest);

                        this.jumpTimer += _dt;
                        float t = Mathf.Clamp01((this.jumpTimer / this.jumpDuration).smooth());
                        Vector3 pos = this.path.getPos(t);
                        this.owner.transform.position2d(pos);
                        // rotZ is the gap between deltaRot scaled by the curve and the running
                        // currentRot. Adding it back makes currentRot equal deltaRot times the
                        // curve value after each frame.
                        float rotZ = this.deltaRot * this.rotationCurve.Evaluate(t) - currentRot;
                        this.owner.transform.Rotate(Vector3.forward, rotZ);
                        this.currentRot += rotZ;

                        // On arrival the crawler snaps to the target and is parented to it, so it
                        // moves with the trunk.
                        if (this.jumpTimer >= this.jumpDuration)
                        {
                            this.owner.transform.position2d(this.target.position);
                            this.owner.transform.parent = this.target.transform;
                            
                            this.owner.feedbackPlayer.play(Feedback.bank.crawler.land);

                            this.state = States.OnTarget;
                        }

                        break;
                    case States.OnTarget:
                        break;
                }
            }

            public override void onStateExit()
            {
                base.onStateExit();

                this.owner.transform.parent = this.parentRestoreOnExit;
                this.state = States.MoveToTarget;
            }
        }
        #endregion
        
        #region travel puddle
        
        /// <summary>
        /// Passes the crawler to the puddle manager, along with whether it was ready to explode,
        /// and then consumes this instance.
        /// </summary>
        [Serializable]
        protected class StateTravelPuddle : State
        {
            public struct Params
            {
                public WaterPuddle puddle;
            }
            public Params param;

            public override void onStateEnter()
            {
                base.onStateEnter();
                
                WaterPuddleManager.transertCrawler(this.param.puddle, this.owner.bodyState == BodyState.ReadyToExplode);

                // Nested transition: the crawler leaves this state during its own entry.
                this.states.current = this.states.consumed;
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
        /// <summary>
        /// checkStart runs first, so the geyser's state change replaces whatever first state
        /// startup chose.
        /// </summary>
        void IEventListener<GeyserInitEvent>.onEvent(GeyserInitEvent _event)
        {
            this.checkStart();
            
            this.buoyancyArea = _event.geyser.buoancyArea;
            Transform buoyancyTransform = this.buoyancyArea.buoyancyLevel;
            this.transform2D.position = buoyancyTransform.position;
            switch (this.buoyancyArea.state)
            {
                case WaterBuoyancyArea.State.Ice:
                    this.states.current = this.states.frozen;
                    break;
                case WaterBuoyancyArea.State.Water:
                    this.states.current = this.states.buoyancy;
                    break;
                default:
                    this.states.current = this.states.fall;
                    break;
            }
        }
        
        
        /// <summary>
        /// Pine composts only matter during a dash and are stored for the bounce. Mushroom composts
        /// need the power and an accepted SeedQueryEvent before the crawler plants.
        /// </summary>
        void IEventListener<CompostEvent>.onEvent(CompostEvent _event)
        {
            switch (_event.type)
            {
                case Compost.Type.Pine:
                    if (this.states.current == this.states.dashDown)
                    {
                        this.states.dashDown.onEvent(_event);
                    }
                    break;
                case Compost.Type.Mushroom:
                    if (!this.hasPower(Power.MushroomSeed)) { return; }
                    SeedQueryEvent queryData = new SeedQueryEvent();
                    queryData.sender = this;
                    _event.sender.gameObject.sendEvent(queryData);
                    if (queryData.queryAccepted)
                    {
                        this.states.seedCompost.param.compostEvent = _event;
                        this.states.current = this.states.seedCompost;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the end (Exit) of a full-screen yap counts. It explodes a ready crawler unless
        /// explosion goes through IActivableGpe, then forwards the yap to the idle or fly state.
        /// </summary>
        void IEventListener<FullscreenYapStim>.onEvent(FullscreenYapStim _stim)
        {
            if (_stim.state != StimEventState.Exit) { return; }
            
            if (!this.useActivableGpe)
            {
                this.tryExplode();
            }

            // Returns right after tryExplode has switched to Explode, so a crawler that just
            // exploded does not react as well.
            if (this.bodyState == BodyState.Explode) { return; }
            
            if (this.isInFog) { return; }
            
            if (this.states.current == this.states.idle)
            { this.states.idle.onEvent(_stim); }
            if (this.states.current == this.states.fly)
            { this.states.fly.onEvent(_stim); }
        }

        private void tryExplode()
        {
            if (this.canExplode)
            {
                this.goToBodyState(BodyState.Explode);
            }
        }

        /// <summary>
        /// Set and cleared by WaterBuoyancyStim. Any non-Enter stim clears it, whichever area sent
        /// it.
        /// </summary>
        private WaterBuoyancyArea buoyancyArea;
        void IEventListener<WaterBuoyancyStim>.onEvent(WaterBuoyancyStim _data)
        {
            if (_data.state == StimEventState.Enter)
            {
                this.buoyancyArea = _data.buoyancyArea;
                return;
            }
            
            this.buoyancyArea = null;
        }

        /// <summary>
        /// Source and destination are set before the switch so that the teleport state's update
        /// finds them.
        /// </summary>
        void IEventListener<CrawlerTeleportEvent>.onEvent(CrawlerTeleportEvent _event)
        {
            this.states.teleport.from = _event.from;
            this.states.teleport.to = _event.to;
            this.states.current = this.states.teleport;
        }

        void IEventListener<CrawlerTeasePlayerEvent>.onEvent(CrawlerTeasePlayerEvent _event)
        {
            this.checkStart();
            this.states.teasePlayer.onEvent(_event);
        }
        
        /// <summary>
        /// Only an idle crawler starts running in front of the player.
        /// </summary>
        void IEventListener<CrawlerMoveInFrontOfPlayerEvent>.onEvent(CrawlerMoveInFrontOfPlayerEvent _event)
        {
            this.checkStart();
            if(this.states.current != this.states.idle) { return; }
            this.states.moveInFrontofPlayer.onEvent(_event);
        }
        
        void IEventListener<CrawlerKeepMovingEvent>.onEvent(CrawlerKeepMovingEvent _event)
        {
            this.checkStart();
            this.states.moveInFrontofPlayer.onEvent(_event);
        }

        void IEventListener<CrawlerConsumeEvent>.onEvent(CrawlerConsumeEvent _event)
        {
            this.checkStart();
            this.states.current = this.states.consumed;
        }

        void IEventListener<CrawlerInGroundSpawnerEvent>.onEvent(CrawlerInGroundSpawnerEvent _event)
        {
            this.checkStart();
            this.states.insideGroundSpawner.onEvent(_event);
        }

        void IEventListener<CrawlerGoOutsideGroundSpawnerEvent>.onEvent(CrawlerGoOutsideGroundSpawnerEvent _event)
        {
            this.checkStart();
            this.states.insideGroundSpawner.onEvent(_event);
        }

        /// <summary>
        /// While in fog the crawler ignores yaps and cannot be activated, and the idle state stays
        /// blocked.
        /// </summary>
        private bool isInFog { get; set; } = false;
        void IEventListener<FogBlockEvent>.onEvent(FogBlockEvent _data)
        {
            this.isInFog = _data.inFog;
        }

        /// <summary>
        /// An Exit only clears the wind it names. After entering B while inside A and then leaving
        /// A, overlappingWind stays B.
        /// </summary>
        public Wind overlappingWind;
        void IEventListener<WindStim>.onEvent(WindStim _data)
        {
            switch (_data.state)
            {
                case StimEventState.Enter:
                    this.overlappingWind = _data.wind;
                    break;
                case StimEventState.Exit:
                    if (this.overlappingWind == _data.wind)
                    { this.overlappingWind = null; }
                    break;
            }
        }

        /// <summary>
        /// Disabled crawlers and crawlers without the Explode power ignore trunk jumps. The trunk
        /// is told before the state changes.
        /// </summary>
        void IEventListener<JumpOnTrunkEvent>.onEvent(JumpOnTrunkEvent _data)
        {
            if (!this.enabled) { return; }
            
            if(!this.hasPower(CrawlerController.Power.Explode)) { return; }
            
            _data.targetTrunk.onCrawlerJump(this);
            
            this.states.jumpOnTrunk.target = _data.target;
            this.states.current = this.states.jumpOnTrunk;
        }
        /// <summary>
        /// A disabled component refuses the grab and an enabled one accepts.
        /// </summary>
        void IEventListener<PuddleGrabRequest>.onEvent(PuddleGrabRequest _data)
        {
            if (!this.enabled)
            {
                _data.acceptRequest = false;
                return;
            }
            _data.acceptRequest = true;
        }

        void IEventListener<PuddleGrabEvent>.onEvent(PuddleGrabEvent _data)
        {
            if (!this.enabled) { return; }
            
            if(!this.hasPower(CrawlerController.Power.Explode)) { return; }

            if (this.states.current == this.states.travelPuddle) { return; }

            // Tutorial grabs hand the crawler to the puddle and consume it instead of travelling.
            if (this.hasGameplayFlag(GameplayFlag.TutorialGrab))
            {
                _data.puddle.onTutorialGrab(this);
                this.states.current = this.states.consumed;
                return;
            }
            
            this.states.travelPuddle.param.puddle = _data.puddle;
            this.states.current = this.states.travelPuddle;
        }
        
        /// <summary>
        /// Serialized so each state's tuning lives in the inspector. stateArray is only used to
        /// initialise them.
        /// </summary>
        [SerializeField]
        private StateList states;
        [NonSerialized]
        private State[] stateArray;
        
        #region activable gpe
        /// <summary>
        /// Offers a yap activation only with useActivableGpe, outside fog, and while canExplode
        /// holds.
        /// </summary>
        ActivableGpeQueryResult IActivableGpe.queryActivation()
        {
            if (this.isInFog) { return ActivableGpeQueryResult.Discard; }
            if (!this.useActivableGpe) { return ActivableGpeQueryResult.Discard; }
            if (this.canExplode) { return ActivableGpeQueryResult.YapActivation; }
            else { return ActivableGpeQueryResult.Discard; }
        }

        /// <summary>
        /// The done callback runs before the explosion attempt.
        /// </summary>
        void IActivableGpe.onActivation(GpeActivator _activator, Action _activationDoneCallback)
        {
            switch (_activator.activationType)
            {
                case GpeActivator.ActivationType.Yap:
                    _activationDoneCallback();
                    this.tryExplode();
                    break;
            }
        }

        /// <summary>
        /// Cancels while in fog, or for a yap once the crawler can no longer explode.
        /// </summary>
        bool IActivableGpe.shouldCancelActivation(GpeActivator _activator)
        {
            if (this.isInFog) { return true; }
            
            switch (_activator.activationType)
            {
                case GpeActivator.ActivationType.Yap:
                    if (!this.canExplode) { return true; }
                    break;
            }
            
            return false;
        }
        #endregion
        
        #region init
        /// <summary>
        /// States get their owner in Awake, before any event or Start can reach them.
        /// </summary>
        protected override void Awake()
        {
            this.dummy_Awake();
            this.transform2D.init(this.transform);
            this.initStates();
        }

        /// <summary>
        /// Every entry in StateList is listed, so each state has an owner before any transition.
        /// </summary>
        private void initStates()
        {
            this.stateArray = new State[]
            {
                this.states.eggBorn,
                this.states.idle,
                this.states.fall,
                this.states.buoyancy,
                this.states.frozen,
                this.states.seedCompost,
                this.states.teleport,
                this.states.teasePlayer,
                this.states.moveInFrontofPlayer,
                this.states.getOutGround,
                this.states.insideGroundSpawner,
                this.states.consumed,
                this.states.swim,
                this.states.drown,
                this.states.fly,
                this.states.dashDown,
                this.states.jumpOnTrunk,
                this.states.invisible,
                this.states.travelPuddle,
            };
            
            foreach (State state in this.stateArray)
            {
                state.init(this);
            }
        }

        /// <summary>
        /// Registration follows the enabled state, so deactivated crawlers leave the shared list
        /// and stop receiving feedback markers.
        /// </summary>
        protected override void OnEnable()
        {
            this.dummy_OnEnable();
            this.registerCallback();
            crawlers.Add(this);
        }

        protected override void OnDisable()
        {
            this.dummy_OnDisable();
            this.unregisterCallback();
            crawlers.Remove(this);
        }

        protected override void Start()
        {
            this.dummy_Start();
            this.checkStart();
        }

        /// <summary>
        /// Makes checkStart run once, whether it is reached from Start or from an earlier event or
        /// call.
        /// </summary>
        private bool startDone = false;
        /// <summary>
        /// Order: powers, then the skip check (which returns before any body state is applied),
        /// then the archive or startWithPowersActivated body state, body root attachment, the first
        /// state from the archive or startState, and finally goToBodyState, which writes the
        /// archive and notifies the new state.
        /// </summary>
        private void checkStart()
        {
            if(this.startDone) { return; }
            startDone = true;

            this.powers = this.startPowers;

            BodyState startbodyState = BodyState.Idle;
            if (this.skipEvaluator.matchesCurrentSaveStrict)
            {
                switch (this.skipAction)
                {
                    case SkipAction.Invisible:
                        this.states.setFirstState(this.states.invisible);
                        break;
                }
                return;
            }
            else if (this.archive.hasPersistent)
            {
                // A saved crawler is restored to its saved position and body state.
                startbodyState = this.archive.persistent.bodyState;
                this.transform.position2d(this.archive.persistent.position);
            }
            else if (this.startWithPowersActivated && this.hasPower(Power.Explode))
            {
                startbodyState = BodyState.ReadyToExplode;
            }

            // The body root is reparented to its attach point and zeroed there.
            if (this.bodyRoot)
            {
                this.bodyRoot.transform.parent = this.bodyAttachPoint.transform;
                this.bodyRoot.transform.localPosition = Vector3.zero;
            }

            if (this.archive.hasPersistent)
            {
                switch (this.archive.persistent.state)
                {
                    case ArchiveState.Idle:
                        this.tryStickGround();
                        break;
                    case ArchiveState.Dead:
                        // Dead saves reappear invisible, which deactivates the GameObject.
                        this.states.setFirstState(this.states.invisible);
                        break;
                }
            }
            else
            {
                switch (this.startState)
                {
                    case StartState.Idle:
                        this.tryStickGround();
                        break;
                    case StartState.EggBornInstant:
                        this.states.eggBorn.param.instant = true;
                        this.states.setFirstState(this.states.eggBorn);
                        break;
                    case StartState.EggBorn:
                        this.states.setFirstState(this.states.eggBorn);
                        break;
                    case StartState.InsideSpawner:
                        this.states.setFirstState(this.states.insideGroundSpawner);
                        break;
                }
            }

            this.goToBodyState(startbodyState, true);
        }

        /// <summary>
        /// Looks for a floor up to 10 units below. On success the crawler sticks and enters the
        /// given state, idle by default; otherwise it falls. Both paths use setFirstState, so the
        /// current state gets no onStateExit.
        /// </summary>
        void tryStickGround(State _stickGroundState = null)
        {
            Vector2 pos = this.transform2D.position;
            Vector2 dir = -Vector2.up;
            ShapeCastResult castResult = this.stick.shapeCastEdge(pos, pos + dir * 10, EdgeType.Floor, true);
            if (castResult.success)
            {
                this.stick.stick(castResult);
                this.stick.updateTransform(false);
                this.states.setFirstState(_stickGroundState ?? this.states.idle);
            }
            else
            {
                this.states.setFirstState(this.states.fall);
            }
        }
        #endregion

        #region update
        /// <summary>
        /// Per-frame pipeline. The order matters: prevPos before anything moves, buoyancy capture
        /// before the state update, then measured velocity, facing, slope, material contact, body
        /// state, legs, and finally the archive write.
        /// </summary>
        protected override void Update()
        {
            this.dummy_Update();
            
            // With time frozen, nothing updates, including the archive.
            if (Manager.main.isTimeFrozen) { return; }

            float _dt = Time.deltaTime;
            this.prevPos = this.transform.position;
            
            // Runs before the state update so a crawler that just reached the water floats this
            // frame.
            this.states.buoyancy.checkEnter();
            this.states.update(_dt);
            
            this.updateActualVelocity(_dt);
            
            this.updateFacing();
            this.updateSlopeRotation(_dt);
            this.updateGameMaterialContact();

            this.updateBodyState(_dt);
            this.updateLeg(_dt);

            this.writeArchive();
        }
        
        #region slope rotation
        /// <summary>
        /// Turn rate of the smoothed up direction. With 12 and dt 0.02, 24% of the remaining angle
        /// is closed per frame.
        /// </summary>
        [Header("Slope Rotation")] public float slopeSmoothSpeed = 12;
        public float landingAnticipationRaycastLength = 1;
        
        private Vector2 up = Vector2.up;
        
        /// <summary>
        /// Eases the stored up toward the edge normal while stuck, and toward world up otherwise.
        /// </summary>
        private void updateSlopeRotation(float _dt)
        {
            Vector2 surfaceUp = Vector2.up;
            if (this.stick.isSticked) { surfaceUp = this.transform2D.up; }
            Angle currentAngle = this.up.toAngleFast();
            Angle targetAngle = surfaceUp.toAngleFast();
            currentAngle += (targetAngle - currentAngle) * this.slopeSmoothSpeed * _dt;
            this.up = currentAngle.toDirection();
        }
        #endregion
        #endregion
        
        #region callbacks
        private void registerCallback()
        {
            this.feedbackPlayer.onFeedbackMarker += this.onFeedbackMarker;
        }
        
        private void unregisterCallback()
        {
            this.feedbackPlayer.onFeedbackMarker -= this.onFeedbackMarker;
        }

        /// <summary>
        /// The animation's Explode marker plays the explosion and, when stuck, tells the floor's
        /// owner to destroy itself through a StickingShapeEvent.
        /// </summary>
        private void onFeedbackMarker(FeedbackMarker _feedbackMarker)
        {
            switch (_feedbackMarker.action)
            {
                case FeedbackMarker.MarkerAction.Explode :
                    this.feedbackPlayer.stop(Feedback.bank.crawler.iceBuoyancy, true);
                    this.feedbackPlayer.play(Feedback.bank.crawler.explode);
                    if (this.stick.isSticked)
                    {
                        GameObject floor = this.stick.stickEdge.fixture.owner.gameObject;
                        var stickingShapeEvent = new StickingShapeEvent
                        {
                            sender = this,
                            state = StickingShapeEvent.State.Destroy,
                        };
                        floor.sendEvent(stickingShapeEvent);
                    }
                    
                    break;
            }
        }
        #endregion
        
        /// <summary>
        /// Lets a spawner mark an idle crawler for off-screen removal, optionally only when it is
        /// not inflated.
        /// </summary>
        internal void checkCrawlerNotOnScreenBackInSpawner(bool _onlyIfBodyStateIdle)
        {
            if (this.states.current != this.states.idle) { return; }
            if (_onlyIfBodyStateIdle && this.bodyState != BodyState.Idle) { return; }
            this.autoDestroyInstanceAfterTooMuchTimeOutOfScreen = true;
        }

        /// <summary>
        /// Raised once by the consumed state after its delay.
        /// </summary>
        public Action<CrawlerController> onConsumed;

        public delegate void OnSeedCallback(CrawlerController _crawler);
        /// <summary>
        /// Raised when the crawler seeds and also when it drowns.
        /// </summary>
        public OnSeedCallback onSeed;
        
        public delegate void OnMoveCallback(CrawlerController _crawler);
        public OnSeedCallback onMove;
        
        /// <summary>
        /// Runs startup first so the attract point is not lost to a later first state.
        /// </summary>
        internal void walkNearPoint(Transform _transform)
        {
            this.checkStart();
            this.states.idle.walkNearPoint(_transform);
        }

        /// <summary>
        /// Forces the body state from outside after startup.
        /// </summary>
        internal void inflate(bool _inflated)
        {
            this.checkStart();
            this.goToBodyState(_inflated ? BodyState.ReadyToExplode : BodyState.Idle, true);
        }

        /// <summary>
        /// Shared by all crawler instances. Each one is added on enable and removed on disable, and
        /// the idle state scans it for avoidance and mutual fleeing.
        /// </summary>
        private static readonly List<CrawlerController> crawlers = new List<CrawlerController>();
    }
}
