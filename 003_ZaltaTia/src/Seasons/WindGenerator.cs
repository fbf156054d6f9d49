/*
 * Runs a seasonal wind emitter as a four-state machine (unvisible, small, big, blowing wind) and
 * saves the current state to a persistent archive so it can be restored when the object starts
 * again. An activator first calls queryActivation, then onActivation. A season activation grows
 * the generator to big or reduces it to small, and a Yap activation makes it blow. A timed blow
 * ends by triggering the blow-end animation and moving to the unvisible state. Start calls
 * initState, which wires the states to this owner before Update begins ticking the machine.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons {

	public abstract class WindGenerator : BaseMonoBehaviour, IActivableGpe, IArchiveClient {


		/// <summary>
		/// Exposes the private archive only through the interface, so the archive system can read
		/// and write it while other code cannot.
		/// </summary>
		BaseArchive IArchiveClient.archive => archive;

		// --- archive

		readonly Archive archive = new Archive();

		/// <summary>
		/// Small, Big and BigBlowWind are written when the matching state is entered; the unvisible
		/// state writes nothing, so the archive keeps the last value. Invalid is treated as "no
		/// saved state" by initState.
		/// </summary>
		public enum ArchiveState {
			Invalid,
			Small,
			Big,
			BigBlowWind
		}

		class Archive : PersistentArchive<ArchiveState> {}

		/// <summary>
		/// Overwrites the stored value each time a state is entered, so the archive always holds
		/// the most recently entered archived state.
		/// </summary>
		void writeArchive( ArchiveState _state ) {
			archive.persistent = _state;
		}

		// --- YAP SUPPORT --------

		public void windInstantPowerOn() {
			// Unity's object bool check skips a wind that is unassigned or destroyed.
			if ( leftWind )
				leftWind.instantPowerOn();

			if ( rightWind )
				rightWind.instantPowerOn();
		}


		// ---
		[Tooltip("the seasons where the gpe can make wind if activated")]
		public SeasonMask seasonWind;

		// --- animator params

		[Serializable]
		public class AnimParams {
			public Animator animator;

			/// <summary>
			/// Hashed once so that trigger and state calls avoid string lookups at runtime.
			/// </summary>
			public static readonly int activateTrigger = Animator.StringToHash( "activate" );
			public static readonly int blowStartTrigger = Animator.StringToHash( "blow start" );
			public static readonly int blowEndTrigger = Animator.StringToHash( "blow end" );
			public static readonly int appearTrigger = Animator.StringToHash( "grow" );
			public static readonly int inactivateTrigger = Animator.StringToHash( "inactivate" );

			public static readonly int inactivateIdleState = Animator.StringToHash( "inactivate idle" );
			public static readonly int notGrowIdleState = Animator.StringToHash( "not grow idle" );

			public void setTrigger( int _hash ) {
				animator.SetTrigger( _hash );
			}

			public void playState( int _hash ) {
				animator.Play( _hash );
			}
		}

		[Header("internal")]
		public Wind leftWind;
		public Wind rightWind;
		public AnimParams animParams;

		// --- STATES

		protected abstract class BaseState : BaseAIState<WindGenerator, StateMachine, BaseState> {

			protected AnimParams animParams {
				get {
					return owner.animParams;
				}
			}
		}

		[Serializable]
		protected class StateMachine : BaseAIStateMachine<WindGenerator, StateMachine, BaseState> {
			public StateUnvisible unvisible;
			public StateSmall small;
			public StateBig big;
			public StatBlowWind blowWind;


			public override void init( WindGenerator _owner ) {
				base.init( _owner );

				addState( unvisible );
				addState( small );
				addState( big );
				addState( blowWind );
			}
		}

		[Serializable]
		protected class StateUnvisible : BaseState {
			public struct Param {
				public bool instantIdle;

				internal void reset() {
					instantIdle = false;
				}
			}

			public Param param;

			/// <summary>
			/// When instantIdle is set, the animator jumps straight to the idle pose with no
			/// transition; the flag is cleared on exit, so it applies to a single entry only.
			/// </summary>
			public override void onStateEnter() {
				base.onStateEnter();

				if ( param.instantIdle )
					animParams.playState( AnimParams.notGrowIdleState );
			}

			public override void onStateExit() {
				base.onStateExit();

				param.reset();
			}
		}

		[Serializable]
		protected class StateSmall : BaseState {
			public enum Context {
				Invalid,
				InstantIdle,
				Appear,
				Reduce
			}

			public struct Param {
				public Context context;

				internal void reset() {
					context = Context.Invalid;
				}
			}

			public Param param;

			public override void onStateEnter() {
				base.onStateEnter();

				// The archive is written before the animation choice, so an Invalid context (the
				// value after reset) still records Small but plays nothing.
				owner.writeArchive( ArchiveState.Small );

				switch( param.context ) {
				
				case Context.InstantIdle:
					animParams.playState( AnimParams.inactivateIdleState );
					break;

				case Context.Appear:
					animParams.setTrigger( AnimParams.appearTrigger );
					break;
				
				case Context.Reduce:
					animParams.setTrigger( AnimParams.inactivateTrigger );
					break;
				}
			}

			public override void onStateExit() {
				base.onStateExit();

				param.reset();
			}
		}

		[Serializable]
		protected class StateBig : BaseState {
			public override void onStateEnter() {
				base.onStateEnter();

				owner.writeArchive( ArchiveState.Big );

				animParams.setTrigger( AnimParams.activateTrigger );
			}
		}

		[Serializable]
		protected class StatBlowWind : BaseState {

			public struct Param {
				public bool instant;

				public void reset() {
					instant = false;
				}
			}

			public Param param;
			[Tooltip("if not using duration, will blow until the season is not good?")]
			public bool useDuration = true;
			[DependsOn("useDuration")]
			public float duration = 3f;
			[Tooltip("Soundscape(s) using that specific controller to trigger when starting blowing wind")]
			public FeedbackController soundscapeControllerOnBlowWind;


			public override void onStateEnter() {
				base.onStateEnter();

				owner.writeArchive( ArchiveState.BigBlowWind );

				animParams.setTrigger( AnimParams.blowStartTrigger );

				// On restore from the archive, the winds are powered on directly and the
				// soundscape is skipped, so reloading does not replay the start-of-blow audio.
				if ( param.instant ) {
					owner.windInstantPowerOn();
					return;
				}

				if ( soundscapeControllerOnBlowWind ) {
					Manager.audio.triggerSoundscapeWithController( soundscapeControllerOnBlowWind );
				}
			}

			public override void onStateExit() {
				base.onStateExit();

				param.reset();
			}

			public override void onStateUpdate( float _dt ) {
				base.onStateUpdate( _dt );

				// With duration = 3, the blow ends on the first update where more than 3 seconds
				// have passed. If useDuration is off, the state stays here until another
				// transition replaces it.
				if ( useDuration && timeInState > duration ) {
					//turn off wind
					animParams.setTrigger( AnimParams.blowEndTrigger );
					states.current = states.unvisible;
				}
			}
		}

		[SerializeField]
		StateMachine states;

		// --- MONO BEHAVIOUR

		protected override void Start() {
			dummy_Start();

			initState();
		}

		protected override void Update() {
			dummy_Update();

			states.update( Time.deltaTime );
		}

		void initState() {
			states.init( this );

			//check into archive (see ArchiveState)
			if ( archive.hasPersistent && archive.persistent != ArchiveState.Invalid ) {
				switch( archive.persistent ) {
				
				case ArchiveState.Small:
					states.small.param.context = StateSmall.Context.InstantIdle;
					states.current = states.small;
					break;
				
				case ArchiveState.Big:
					states.current = states.big;
					break;

				case ArchiveState.BigBlowWind:
					states.blowWind.param.instant = true;
					states.current = states.blowWind;
					break;

				// Only reached by an unnamed enum value; it returns without setting a current
				// state.
				default:
					return;
				}
				return;
			}

			//basic state of start
			states.small.param.context = StateSmall.Context.InstantIdle;
			states.current = states.small;
		}

		// --- IActivableGpe

		ActivableGpeQueryResult IActivableGpe.queryActivation() {
			// Example: in a season included in seasonWind, a small generator asks to be turned on.
			// Outside those seasons, a big generator asks to be turned off. Any other pairing,
			// including a generator that is blowing or unvisible, is discarded.
			if ( seasonWind.hasFlag( Manager.seasons.season ) && states.current == states.small ) {
				//turn on
				return ActivableGpeQueryResult.SeasonAndYapActivation;
			
			} else if ( !seasonWind.hasFlag( Manager.seasons.season ) && states.current == states.big ) {
				//turn off
				return ActivableGpeQueryResult.SeasonActivation;
			
			} else {
				return ActivableGpeQueryResult.Discard;
			}
		}

		void IActivableGpe.onActivation( GpeActivator _activator, Action _activationDoneCallback ) {
			// The done callback is invoked right after the state switch, so the activator is
			// released as soon as the animation trigger is set, not when the animation ends.
			if ( _activator.activationType == GpeActivator.ActivationType.Season ) {
				
				//2 cases
				if ( seasonWind.hasFlag( Manager.seasons.season ) ) {
					//turn offf -> turn on wind
					states.current = states.big;
				
				} else {
					//turn on -> turn off wind
					states.small.param.context = StateSmall.Context.Reduce;
					states.current = states.small;
				}
				_activationDoneCallback();

			} else if ( _activator.activationType == GpeActivator.ActivationType.Yap ) {
				//blow!
				states.current = states.blowWind;
				_activationDoneCallback();
			}
		}

		bool IActivableGpe.shouldCancelActivation( GpeActivator _activator ) {
			// Cancels a Yap activation whose recorded season no longer matches the current one, so
			// the generator cannot blow after the season has changed.
			return _activator.activationType == GpeActivator.ActivationType.Yap && _activator.season != Manager.seasons.season;
		}
	}
}
