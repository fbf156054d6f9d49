/*
 * Runs a stone that a jellyfish enters and that the player later frees it from, using a small
 * state machine. Every state change is also written to a persistent archive. Start picks the first
 * state in this order: the quest check, then the saved state, then waiting. Update moves from
 * waiting to holding once part 1 is complete, and it lights the stone when allowed. A YapStim
 * enter event frees the jellyfish when the player has the Spirit power. turnLight keeps the
 * animator, the inside-loop feedback and lightOn in step.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class JellyfishStone : BaseMonoBehaviour, IEventListener<YapStim>, IArchiveClient
	{
		BaseArchive IArchiveClient.archive
		{
			get { return archive; }
		}

		// archive
		readonly Archive archive = new Archive();
		/// <summary>
		/// Saves the given state, or the current state when passed None. onJellyfishWillEnterStone
		/// uses the override to save ContainsJellyFish before the state itself changes.
		/// </summary>
		void writeArchive(State _stateOverride = State.None)
		{
			archive.persistent = _stateOverride != State.None ? _stateOverride : state;
		}

		[Tooltip("Soundscape with this controller to trigger when activating the stone")]
		public FeedbackController soundscapeControllerOnActivation;

		[Header("LD")] public CinematicPath entrancePath;

		public CinematicPath exitPath;

		public JellyfishController jellyfish;

		public QuestProgressEvaluator skipToReleased;

		[Header("internal")] public FeedbackPlayer feedbackPlayer;

		public Phantom phantom;

		public AnimParam animParam;

		public bool isTriggerringSoundscape;
		[DependsOn("isTriggerringSoundscape")]
		public SoundscapeFadeTrigger.TriggerSoundscapeId soundScapeTriggerId;

		State state;

		bool lightOn;

		protected override void Awake()
		{
			base.Awake();

			// Gives the jellyfish its back-reference during Awake, ahead of the Start calls.
			jellyfish.jellyfishStone = this;
		}

		protected override void Start()
		{
			base.Start();

			phantom.sendMessageRoot = this.gameObject;

			initState();
		}

		void initState()
		{
			// State stays None only until the first goToState, so a state already set, for example
			// by an enter callback arriving before Start, is kept.
			if (state != State.None) return;

			// Strictly matching quest progress wins over the saved state, and the saved state wins
			// over the default. All three jump instantly, so no transition animation plays on
			// load.
			if (skipToReleased.matchesCurrentSaveStrict)
			{
				goToState(State.ReleasedJellyfish, true);
				return;
			}

			// A saved None counts the same as no save.
			if (archive.hasPersistent && archive.persistent != State.None)
			{
				goToState(archive.persistent, true);
				return;
			}

			goToState(State.WaitingJellyfishToEnter, true);
		}


		protected override void Update()
		{
			base.Update();

			switch (state)
			{
				case State.WaitingJellyfishToEnter:
					// Checked each frame: once part 1 is complete, the stone counts as holding the
					// jellyfish even if the enter callbacks never ran.
					if (GameSave.current.part1Complete)
					{
						goToState(State.ContainsJellyFish);
					}

					break;
				case State.ContainsJellyFish:
					// goToState skips the light when it cannot turn on yet, so this retries each
					// frame. Once part 1 is complete or the player gains Spirit, it plays the
					// non-instant activation.
					if (!lightOn && canTurnLightOn())
					{
						turnLight(true, true);
					}

					break;
			}
		}

		bool canTurnLightOn()
		{
			return GameSave.current.part1Complete || Manager.main.player.hasPower(PlayerController.Power.Spirit);
		}

		void goToState(State _state, bool _instant = false)
		{
			// Asking for the current state does nothing, so no animation, sound or save repeats.
			if (state == _state) return;

			state = _state;

			// Overwrites any value that onJellyfishWillEnterStone saved ahead of the change.
			writeArchive(State.None);

			switch (state)
			{
				case State.WaitingJellyfishToEnter:
				{
					turnLight(false, _instant);
					// With no entrance path, the jellyfish stays where it is.
					if (entrancePath)
					{
						jellyfish.teleport(entrancePath.getWorldPos2dAtDistance(0f));
					}

					break;
				}
				case State.ContainsJellyFish:
				{
					if (!canTurnLightOn())
					{
						break;
					}

					turnLight(true, _instant);

					break;
				}
				case State.ReleasedJellyfish:
				{
					turnLight(false, _instant);

					feedbackPlayer.stop(Feedback.bank.jellyfishStone.jellyfishInside);

					if (isTriggerringSoundscape)
					{
						SoundscapeFadeTrigger.onTriggerEvent(soundScapeTriggerId);

					}

					// An instant release, as on load, puts the jellyfish at the end of the exit
					// path (distance equal to the ribbon's total length). A live release starts it
					// at distance 0.
					jellyfish.teleport(exitPath.getWorldPos2dAtDistance(_instant ? exitPath.ribbon.totalLength : 0f));
					jellyfish.onStoneRelease(_instant);

					// The activation soundscape plays only for live releases, not when a saved
					// state is restored.
					if (!_instant && soundscapeControllerOnActivation)
					{
						Manager.audio.triggerSoundscapeWithController(soundscapeControllerOnActivation);
					}

					break;
				}
			}
		}

		void turnLight(bool _value, bool _instant)
		{
			lightOn = _value;

			if (_value)
			{
				if (_instant)
				{
					// Instant changes jump straight to the idle state on layer 0. Otherwise a
					// trigger lets the animator run its transition.
					animParam.animator.Play(AnimParam.idleLightOn, 0);
				}
				else
				{
					animParam.animator.SetTrigger(AnimParam.active);
				}

				feedbackPlayer.play(Feedback.bank.jellyfishStone.jellyfishInside);
			}
			else
			{
				if (_instant)
				{
					animParam.animator.Play(AnimParam.idleLightOff, 0);
				}
				else
				{
					animParam.animator.SetTrigger(AnimParam.inactive);
				}

				feedbackPlayer.stop(Feedback.bank.jellyfishStone.jellyfishInside);
			}
		}

		void IEventListener<YapStim>.onEvent(YapStim _stim)
		{
			// Only the entering edge of the stim counts, and only while the jellyfish is inside
			// and the player has Spirit.
			if (_stim.state != StimEventState.Enter) return;
			if (state != State.ContainsJellyFish) return;
			if (Manager.main.player.hasPower(PlayerController.Power.Spirit))
			{
				releaseJellyfish();
			}
		}

		void releaseJellyfish()
		{
			// Release feedback is optional and plays only when the bank assigns one.
			goToState(State.ReleasedJellyfish);

			if (Feedback.bank.jellyfishStone.release)
				feedbackPlayer.play(Feedback.bank.jellyfishStone.release);
		}

		/// <summary>
		/// Saves ContainsJellyFish but leaves the state as it is, so jellyfishCanEnter still
		/// returns true until onJellyfishEnterStone runs.
		/// </summary>
		internal void onJellyfishWillEnterStone()
		{
			// save jellyfish inside
			writeArchive(State.ContainsJellyFish);
		}

		internal void onJellyfishEnterStone()
		{
			goToState(State.ContainsJellyFish);
			feedbackPlayer.play(Feedback.bank.jellyfishStone.absorbJellyfish);
		}

		/// <summary>
		/// Entry is accepted only while waiting. Any other state, including None before Start,
		/// refuses it.
		/// </summary>
		internal bool jellyfishCanEnter()
		{
			return state == State.WaitingJellyfishToEnter;
		}

		internal void onJellyfishTouchedByPlayer()
		{
			// PlayerTouchedJellyfish has no case in goToState, so it only updates and saves the
			// state and leaves the light and jellyfish alone. From then on Update, the YapStim
			// release and jellyfishCanEnter all do nothing.
			goToState(State.PlayerTouchedJellyfish);
		}

		/// <summary>
		/// None marks an unset state, both in memory and in the archive.
		/// </summary>
		enum State
		{
			None,
			WaitingJellyfishToEnter,
			ContainsJellyFish,
			ReleasedJellyfish,
			PlayerTouchedJellyfish,
		}

		class Archive : PersistentArchive<State>
		{
		}

		/// <summary>
		/// Animator names are hashed once and shared by every stone. The idle names are state names
		/// passed to Animator.Play; active and inactive are triggers.
		/// </summary>
		[System.Serializable]
		public class AnimParam
		{
			public static readonly int active = Animator.StringToHash("active");
			public static readonly int inactive = Animator.StringToHash("inactive");
			public static readonly int idleLightOn = Animator.StringToHash("idle light on");
			public static readonly int idleLightOff = Animator.StringToHash("idle light off");

			public Animator animator;
		}		
	}
}
