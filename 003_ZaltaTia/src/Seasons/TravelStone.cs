/*
 * Travel stone driven by a four-state machine (not in world, in world, activable, activated) whose
 * current state is saved to an archive on every state entry. At Start the starting state comes
 * from the archive, then the strict skip-to-released check, then the in-world window, and it is
 * entered with the instant flag so no sequence plays. Activable is reached from InWorld by polling
 * the quest evaluator each update while activation is allowed. A yap stim then moves it to
 * Activated, which opens the travel ribbon. RevealEvent and fog reports gate that activation, and
 * the ribbon asks back whether travel is visible.
 */
using System;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class TravelStone :
		BaseMonoBehaviour,
		IEventListener<YapStim>,
		IEventListener<RevealEvent>,
		IEventListener<FogBlockEvent>,
		IArchiveClient,
		ITrabelRibbonActivator
	{
		#region IArchiveClient implementation
		private class Archive : PersistentArchive<PersistentState>
		{
		}

		private readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive { get { return this.archive; } }
		#endregion

		/// <summary>
		/// Turned off by a hidden RevealEvent or by cutscene_appear; while false the stone cannot
		/// stay Activable or be yapped.
		/// </summary>
		private bool allowActivation = true;
		
		public TravelRibbon travelRibbon;

		[Tooltip("will skip to travel unrolled state if strick match the conditions")]
		public QuestProgressEvaluator skipToTravelReleased;

		[Tooltip("determine the window where the stone should be in world")]
		public QuestProgressEvaluator inWorld;

		[Tooltip("Indicates when the stone became activable (ie, the player can yap on them to release the travel")]
		public QuestProgressEvaluator activableProgressEvaluator;

		[System.Serializable]
		public class AnimParams
		{
			public Animator animator;
			/// <summary>
			/// Hashes are computed once per type and used by playState and setTrigger.
			/// </summary>
			public static readonly int burriedTrigger = Animator.StringToHash("burried");
			public static readonly int inactiveTrigger = Animator.StringToHash("inactive");

			public static readonly int invisibleState = Animator.StringToHash("invisible");
			public static readonly int idleLightOffState = Animator.StringToHash("idle light off");
			public static readonly int idleLightOnState = Animator.StringToHash("idle light on");

			public void playState(int _hash)
			{
				this.animator.Play(_hash);
			}

			public void setTrigger(int _trigger)
			{
				this.animator.SetTrigger(_trigger);
			}
		}
		public AnimParams animParams;

		[Header("internal")]
		[SerializeField] internal FeedbackPlayer feedbackPlayer = null;
		[SerializeField] internal Phantom phantom = null;

		public enum PersistentState
		{
			NotInWorld,
			InWorld,
			Activable,
			Activated,
		}

		[Serializable]
		protected  class StateMachine : 
			BaseAIStateMachine<TravelStone, StateMachine, BaseState>
		{
			public StateNotInWorld notInWorld;
			public StateInWorld inWorld;
			public StateActivable activable;
			public StateActivated activated;

			readonly System.Collections.Generic.List<BaseState> states =
				new System.Collections.Generic.List<BaseState>();

			/// <summary>
			/// Each serialized state is tagged with its archive value so saved values can be mapped
			/// back to states.
			/// </summary>
			public override void init(TravelStone _owner)
			{
				base.init(_owner);

				this.addState(this.notInWorld, PersistentState.NotInWorld);
				this.addState(this.inWorld, PersistentState.InWorld);
				this.addState(this.activable, PersistentState.Activable);
				this.addState(this.activated, PersistentState.Activated);
			}

			private void addState(BaseState _state, PersistentState _persitentState)
			{
				this.states.Add(_state);
				_state.persitentState = _persitentState;
				this.addState(_state);
			}

			public BaseState fromPersistentState(PersistentState _persistentState)
			{
				foreach (BaseState state in this.states)
				{
					if (state.persitentState == _persistentState)
						return state;
				}
				return this.inWorld;

			}
		}
		[SerializeField] StateMachine states = null;

		private void writeArchive()
		{
			this.archive.persistent = this.states.current.persitentState;
		}

		protected abstract class BaseState :
			BaseAIState<TravelStone, StateMachine, BaseState>
		{
			public PersistentState persitentState { get; set; }

			public override void onStateEnter()
			{
				base.onStateEnter();
				// Every state entry rewrites the archive, including entries from initState.
				this.owner.writeArchive();
			}

			public override void onStateExit()
			{
				base.onStateExit();
				// The instant flag lasts for one entry only, so later entries into the same state
				// animate.
				this.paramCommon.reset();
			}

			public ParamCommon paramCommon;
			public struct ParamCommon
			{
				public bool instant;

				public void reset()
				{
					this.instant = false;
				}
			}
		}

		[Serializable]
		protected class StateNotInWorld : BaseState
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				this.owner.animParams.playState(AnimParams.invisibleState);
				// Only this state checks for a missing ribbon; the other states use it directly.
				if (this.owner.travelRibbon)
					this.owner.travelRibbon.hide(true);
			}
		}

		[Serializable]
		protected class StateInWorld : BaseState
		{
			public Param param;
			public struct Param
			{
				public float delay;
			}

			public override void onStateEnter()
			{
				base.onStateEnter();

				// will trigger a call to instantReset() from the ribbon, which should
				// not do anything
				this.owner.travelRibbon.hide(true);

				this.owner.animParams.playState(AnimParams.idleLightOffState);

				this.owner.feedbackPlayer.stop(Feedback.bank.travelStone.travelInside);
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				// Checked every frame, so the stone becomes activable as soon as the save matches
				// and activation is allowed.
				if (this.owner.allowActivation && this.owner.activableProgressEvaluator.matchesCurrentSave)
					this.states.current = this.states.activable;
			}
		}

		[Serializable]
		protected class StateActivable : BaseState
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				this.owner.animParams.playState(AnimParams.idleLightOnState);
				this.owner.travelRibbon.hide(true);					// trigger instantReset

				this.owner.feedbackPlayer.play(Feedback.bank.generic.highlightInteraction);
				this.owner.feedbackPlayer.play(Feedback.bank.travelStone.travelInside);
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				if (!this.owner.allowActivation)
				{
					// Losing activation falls back to InWorld, and a later Show lets the InWorld
					// poll bring it back.
					this.owner.states.current = this.owner.states.inWorld;
				}
			}

			public override void onStateExit()
			{
				base.onStateExit();
				this.owner.feedbackPlayer.stop(Feedback.bank.generic.highlightInteraction);
			}
		}

		[Serializable]
		protected class StateActivated : BaseState
		{
			[Tooltip("Quest to trigger when activating the stone")]
			public QuestTrigger questTrigger;

			[Tooltip("Soundscape with this controller to trigger when activating the stone")]
			public FeedbackController soundscapeController;

			public override void onStateEnter()
			{
				base.onStateEnter();

				// Animated path: the ribbon opens from the stone's 2D position and the quest and
				// soundscape triggers fire; the instant path only shows the ribbon in its final
				// state.
				if (!this.paramCommon.instant)
				{
					// will go to disabledfinish, via the animator
					// toward a disabled state after a while.
					this.owner.animParams.setTrigger(AnimParams.inactiveTrigger);
					this.owner.travelRibbon.doTravelRibbonOpeningSequence(
						this.owner.transform.position2d());
					this.owner.feedbackPlayer.play(Feedback.bank.travelStone.release);

					if (this.questTrigger)
						this.questTrigger.scriptTrigger();
					if (this.soundscapeController)
						Manager.audio.triggerSoundscapeWithController(this.soundscapeController);
				}
				else
				{
					this.owner.animParams.playState(AnimParams.idleLightOffState);
					this.owner.travelRibbon.show(true);
				}

				// Both paths stop the travel inside feedback that StateActivable started.
				this.owner.feedbackPlayer.stop(Feedback.bank.travelStone.travelInside); 

			}
        }

		protected override void Awake()
		{
			base.Awake();
			// Registers itself with the ribbon before Start, so the ribbon can query
			// isTravelVisible.
			if (this.travelRibbon)
				this.travelRibbon.activator = this;
		}

		protected override void Start()
		{
			base.Start();
			// The machine has to be initialised before initState looks up states through it.
			this.states.init(this);
			this.initState();

			this.phantom.sendMessageRoot = this.gameObject;
		}

		protected override void Update()
		{
			base.Update();
			this.states.update(Time.deltaTime);
		}


		private void initState()
		{
			PersistentState persistentState;
			// An archived value takes priority, then the strict skip check, then the in-world
			// window; for example with no archive and a strict match the stone starts Activated
			// with the ribbon shown and no quest trigger.
			if (this.archive.hasPersistent)
				persistentState = this.archive.persistent;
			else if (this.skipToTravelReleased.matchesCurrentSaveStrict)
				persistentState = PersistentState.Activated;
			else
				persistentState =
					this.inWorld.matchesCurrentSave ?
					PersistentState.InWorld :
					PersistentState.NotInWorld;

			BaseState state = this.states.fromPersistentState(persistentState);
			// Marks this first entry as instant, so the starting state snaps without playing its
			// sequence.
			state.paramCommon.instant = true;
			this.states.current = state;
		}

		void IEventListener<YapStim>.onEvent(YapStim _stim)
		{
			if (_stim.state != StimEventState.Enter)
				return;

			if (this.states.current != this.states.activable)
				return;

			if (!this.allowActivation)
				return;

			if (this.isInFog)
				return;

			this.states.current = this.states.activated;
		}

		void IEventListener<RevealEvent>.onEvent(RevealEvent _data)
		{
			// allow activation blocks the travel stone to be in the
			// activable state, following animation, frequency throbbing
			// on the touch etc (by opposition, when the game does not allow to
			// acctivate this way).

			this.allowActivation = _data.state == RevealEvent.State.Show;
		}

		private bool isInFog { get; set; }
		void IEventListener<FogBlockEvent>.onEvent(FogBlockEvent _data)
		{
			this.isInFog = _data.inFog;
		}

		public void cutscene_appear()
		{
			if (!Application.isPlaying)
				return;

			if (this.states.current != this.states.notInWorld)
				return;

			// Activation is blocked right after the cutscene, so the stone stays InWorld until a
			// Show event allows it again.
			this.allowActivation = false;
			this.states.current = this.states.inWorld;
		}

		bool ITrabelRibbonActivator.isTravelVisible()
		{
			return this.states.current == this.states.activated;
		}
	}
}
