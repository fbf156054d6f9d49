/*
 * A growing and shrinking branch, drawn as a ribbon whose lengthCursor runs from 0 (retracted) to
 * 1 (expanded), with optional compost objects that follow it. A yap stim, or a yap activation when
 * useActivableGpe is set, retracts it from Expanded. A trigger entry expands it again once it is
 * Retracted, and only once, since the triggered flag is kept. Every state change is written to a
 * persistent archive, with in-between states stored as their end state. The expand and retract
 * coroutines can take player control and the camera for the length of the animation.
 */
using System.Collections;
using Boomlagoon.Json;
using Swing;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class SpiritEater : BaseMonoBehaviour, IEventListener<YapStim>, IActivableGpe, IArchiveClient, IEventListener<TriggerData>, ITutorialMoveStateHandler
	{
		public float branchRetractSpeed = 5;
		public float branchExpandSpeed = 5;
		public bool showExpandOnCamera = true;
		public Animator animator;
		public FeedbackPlayer feedbackPlayer;
		public Transform attractionTransform;
		public RibbonAttachPoint attachPoint;
		public BoxCameraSubject subject;
		public bool useActivableGpe;
		public bool showRetractOnCamera;
		public SpiritFlowerFeedbackBank bank;
		public SpiritEaterCompost[] composts;
		/// <summary>
		/// Applied instantly in Start when nothing else has set a state before then.
		/// </summary>
		public State startState = State.Expanded;
		public enum State
		{
			Invalid,
			Retracting,
			Retracted,
			Expanding,
			Expanded,
			ExpandedNotReactingToYap,
			Hidden,
		}
		/// <summary>
		/// Starts as Invalid, the first member, which is how Start tells that no state has been
		/// applied yet.
		/// </summary>
		private State state;

		private readonly Archive archive = new Archive();

		public struct ArchiveData
		{
			public State state;
			public bool triggered;

			public JsonObject toJson()
			{
				return new JsonObject
				{
					{"__type", "SpiritEater_ArchiveData"},
					{"state", state},
					{"triggered", triggered},
				};
			}

			/// <summary>
			/// Missing keys leave the defaults in place: Invalid for state and false for triggered.
			/// </summary>
			public void fromJson(JsonObject _json)
			{
				JsonValue value;
				if (_json.TryGetValue("state", out value))
					state = (State)(int)value;
				if (_json.TryGetValue("triggered", out value))
					triggered = (bool)value;
			}

			public static implicit operator JsonValue(ArchiveData value)
			{
				return new JsonValue(value.toJson());
			}

			public static implicit operator ArchiveData(JsonValue value)
			{
				ArchiveData data = default(ArchiveData);
				data.fromJson(value.Object);
				return data;
			}
		}

		private class Archive : PersistentArchive<ArchiveData>
		{
		}

		private static class AnimStates
		{
			public static readonly int close = Animator.StringToHash("close");
			public static readonly int open = Animator.StringToHash("open");
			public static readonly int idleOpen = Animator.StringToHash("idle open");
		}

		BaseArchive IArchiveClient.archive
		{
			get { return this.archive; }
		}

		/// <summary>
		/// Retracting and Expanding are saved as the state they lead to, so a restored object lands
		/// directly on the end state.
		/// </summary>
		private void writeArchive()
		{
			switch (state)
			{
				case State.Retracting:
					archive.persistent.state = State.Retracted;
					break;
				case State.Expanding:
					archive.persistent.state = ignoreRetractAfterExpand ? State.ExpandedNotReactingToYap : State.Expanded;
					break;
				default:
					archive.persistent.state = state;
					break;
			}
			archive.persistent.triggered = triggered;
		}

		private SpiritFlowerFeedbackBank feedbackBank
		{
			get { return bank ? bank : Feedback.bank.spiritFlower; }
		}

		/// <summary>
		/// Returns early for the current state. Instant Expanding and Retracting recurse straight
		/// into their end states, and the archive is written after each change.
		/// </summary>
		private void goToState(State _retractState, bool _instant = false)
		{
			if (state == _retractState)
				return;

			state = _retractState;

			switch (state)
			{
				case State.Expanding:
					if (_instant)
					{
						goToState(ignoreRetractAfterExpand ? State.ExpandedNotReactingToYap : State.Expanded, true);
					}
					else
					{
						StartCoroutine(expand());
						compostAction(CompostAction.AutoEnableOnExpand);
					}
					break;

				case State.Expanded:
					if (_instant)
					{
						// Jumps the ribbon to full length and shows the composts without
						// animation.
						attachPoint.ribbon.lengthCursor = 1;
						compostAction(CompostAction.InstantShow);
					}

					animState = AnimStates.idleOpen;

					feedbackPlayer.stop(feedbackBank.closed);
					break;

				case State.Retracting:
					if (_instant)
					{
						goToState(State.Retracted, true);
					}
					else
					{
						StartCoroutine(retract());
					}
					break;

				case State.Retracted:
					if (_instant)
					{
						this.attachPoint.ribbon.lengthCursor = 0;
						compostAction(CompostAction.InstantHide);
					}
					break;

				// Hiding only deactivates the ribbon object; the cursor and composts are left as
				// they are.
				case State.Hidden:
					this.attachPoint.ribbon.gameObject.SetActive(false);
					break;
			}

			writeArchive();
		}

		private int m_animState;

		/// <summary>
		/// Skips Play when the hash has not changed, so the same animation is not restarted from
		/// the beginning.
		/// </summary>
		private int animState
		{
			set
			{
				if (m_animState == value)
					return;
				m_animState = value;
				animator.Play(value);
			}
		}

		protected override void Start()
		{
			base.Start();

			if (state == State.Invalid)
			{
				goToState(this.startState, true);
			}
		}

		/// <summary>
		/// Ignored when activation goes through IActivableGpe instead. Only Expanded reacts, so
		/// ExpandedNotReactingToYap and states in motion ignore yaps.
		/// </summary>
		void IEventListener<YapStim>.onEvent(YapStim _stim)
		{
			if (_stim.state != StimEventState.Enter)
				return;

			if (useActivableGpe)
				return;

			if (state != State.Expanded)
				return;

			goToState(State.Retracting);
		}

		private IEnumerator retract()
		{
			animState = AnimStates.close;

			if (showRetractOnCamera)
			{
				var player = Manager.main.player;
				player.ai.beginControl(PlayerAI.Mode.Wait);
				Manager.camera.register(subject);
			}

			feedbackPlayer.play(feedbackBank.closed);

			// Waits one second after the close animation starts before the ribbon begins to
			// shrink.
			yield return Wait.forSeconds(1);

			var branchLength       = this.attachPoint.ribbon.totalLength;
			// The duration scales with ribbon length. Example: length 10 and speed 5 gives 2 s.
			// The timer is clamped at 0, so the last frame gives t = 1 and the cursor reaches
			// exactly 0.
			var branchRetractDelay = branchLength / branchRetractSpeed;
			var branchRetractTimer = branchRetractDelay;
			var branchRetractDone  = false;
			var lengthCursorFrom   = this.attachPoint.ribbon.lengthCursor;

			feedbackPlayer.play(feedbackBank.retract);
			feedbackPlayer.play(feedbackBank.retractLoop);

			while (!branchRetractDone)
			{
				branchRetractTimer -= Time.deltaTime;
				if (branchRetractTimer < 0)
				{
					branchRetractTimer = 0;
					branchRetractDone = true;
				}
				var t = 1 - branchRetractTimer / branchRetractDelay;
				var s = MathfExt.smooth(t);
				this.attachPoint.ribbon.lengthCursor = Mathf.Lerp(lengthCursorFrom, 0, s);
				yield return null;
			}

			feedbackPlayer.stop(feedbackBank.retract);
			feedbackPlayer.stop(feedbackBank.retractLoop);

			// Releases the camera subject and the player control taken at the start.
			if (showRetractOnCamera)
			{
				Manager.camera.unregister(subject);

				var player = Manager.main.player;
				player.ai.endControl();
			}

			// Entering Retracted non-instantly leaves the cursor where the loop set it.
			goToState(State.Retracted);
		}

		private void compostAction(CompostAction _action)
		{
			// Null entries in the array are skipped.
			if (composts.isNullOrEmpty())
				return;

			for (var i = 0; i < composts.Length; i++)
			{
				var item = composts[i];
				if (item)
				{
					switch (_action)
					{
						case CompostAction.AutoEnableOnExpand:
							item.autoEnableOnExpand(attachPoint.ribbon, transform);
							break;
						case CompostAction.InstantShow:
							item.enabledInstant(true);
							break;
						case CompostAction.InstantHide:
							item.enabledInstant(false);
							break;
					}
				}
			}
		}

		private enum CompostAction
		{
			AutoEnableOnExpand,
			InstantHide,
			InstantShow,
		}

		private IEnumerator expand()
		{
			if (showExpandOnCamera)
			{
				var player = Manager.main.player;
				player.ai.beginControl(PlayerAI.Mode.Wait);
				Manager.camera.register(subject);
			}

			animState = AnimStates.open;

			var branchLength         = this.attachPoint.ribbon.totalLength;
			// Same timing as retract, but the cursor moves from its current value to 1 and there
			// is no initial wait.
			var branchExpandDelay    = branchLength / this.branchExpandSpeed;
			var branchExpandTimer    = branchExpandDelay;
			var branchExpandDone     = false;
			var lengthCursorFrom     = this.attachPoint.ribbon.lengthCursor;
			feedbackPlayer.play(feedbackBank.expand);
			feedbackPlayer.play(feedbackBank.expandLoop);
			while (!branchExpandDone)
			{
				branchExpandTimer -= Time.deltaTime;
				if (branchExpandTimer < 0)
				{
					branchExpandTimer = 0;
					branchExpandDone = true;
				}
				var t = 1 - branchExpandTimer / branchExpandDelay;
				var s = MathfExt.smooth(t);
				this.attachPoint.ribbon.lengthCursor = Mathf.Lerp(lengthCursorFrom, 1, s);
				yield return null;
			}

			feedbackPlayer.stop(feedbackBank.expand);
			feedbackPlayer.stop(feedbackBank.expandLoop);

			if (showExpandOnCamera)
			{
				Manager.camera.unregister(subject);

				var player = Manager.main.player;
				player.ai.endControl();
			}

			goToState(ignoreRetractAfterExpand ? State.ExpandedNotReactingToYap : State.Expanded);
		}

		/// <summary>
		/// Offers a yap activation only in activable mode while Expanded; every other case is
		/// discarded.
		/// </summary>
		ActivableGpeQueryResult IActivableGpe.queryActivation()
		{
			if (!useActivableGpe)
				return ActivableGpeQueryResult.Discard;

			if (state == State.ExpandedNotReactingToYap)
				return ActivableGpeQueryResult.Discard;

			if (state != State.Expanded)
				return ActivableGpeQueryResult.Discard;

			return ActivableGpeQueryResult.YapActivation;
		}

		/// <summary>
		/// Reports the activation done at once, before the retract animation finishes.
		/// </summary>
		void IActivableGpe.onActivation(GpeActivator _activator, System.Action _activationDoneCallback)
		{
			goToState(State.Retracting);
			_activationDoneCallback();
		}

		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator)
		{
			return state != State.Expanded;
		}

		public void changeState(State _state, bool _instant = false)
		{
			goToState(_state, _instant);
		}

		public bool ignoreRetractAfterExpand;

		private bool triggered;

		/// <summary>
		/// Expands only from Retracted and only on the first entry. Because triggered is archived,
		/// a reload does not allow a second expansion.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			if (_event.state != TriggerData.State.Enter)
				return;

			if (this.state != State.Retracted)
				return;

			if (triggered)
				return;

			triggered = true;

			goToState(State.Expanding);
		}

		bool ITutorialMoveStateHandler.shouldDoMoveTutorial()
		{
			return state == State.Expanded;
		}
	}
}
