/*
 * A rune that floats idle, follows a cinematic path, flies into an altar slot and is then
 * consumed, with a small state machine switching between these four states. Trigger, path, slot
 * and cutscene-cursor events write the target state's parameters and then assign `states.current`.
 * A persistent bool archive is set to true as soon as the rune starts following a path. On the
 * next Start, a saved true or a strict `skipToConsumed` match puts the rune straight into the
 * consumed state. `InfiniteFall` mode ignores save data, always starts idle and plays the fake
 * move feedbacks. Start must run `initState` before Update drives the machine.
 */
using UnityEngine;
using System;
using ZaltaTia;
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class Rune : BaseMonoBehaviour, IEventListener<FollowPathEvent>, IEventListener<RuneReachSlotEvent>, IEventListener<TriggerData>, IArchiveClient, ICutsceneCursorMove
	{
		/// <summary>
		/// Holds one saved bool per rune. It is written true when the rune enters the follow-path
		/// state and when it enters the consumed state.
		/// </summary>
		private class Archive : PersistentArchive<bool> { }
		/// <summary>
		/// Picks which slot of the touched altar this rune flies to; it is passed to
		/// `altar.getSlot` when a `RuneReachSlotEvent` arrives.
		/// </summary>
		public AltarSlot.Id slotId;
		private readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive { get { return archive; } }


		protected abstract class BaseState : BaseAIState<Rune, StateMachine, BaseState> { }

		[System.Serializable]
		protected class StateMachine : BaseAIStateMachine<Rune, StateMachine, BaseState>
		{
			public StateIdle idle;
			public StateFollowPath followPath;
			public StateHeadingAltar headingAltar;
			public StateConsumed consumed;

			/// <summary>
			/// Each serialized state is registered after the owner is bound. This must happen
			/// before `initState` assigns `current`.
			/// </summary>
			public override void init(Rune _owner)
			{
				base.init(_owner);
				addState(idle);
				addState(followPath);
				addState(headingAltar);
				addState(consumed);
			}
		}

		public Mode mode = Mode.Default;
		public FeedbackPlayer feedbackPlayer;
		public RuneFeedbackBank bank;
		public FloatingObjectCPU floatingObject;
		private void writeArchive(bool _consumed)
		{
			archive.persistent = _consumed;
		}

		/// <summary>
		/// Shared by the follow-path and heading-altar states. The speed reached along a path
		/// therefore carries into the altar approach instead of restarting from zero.
		/// </summary>
		private float speed;

		[System.Serializable]
		public class AnimParams
		{
			public static readonly int idleTrigger = Animator.StringToHash("idle");
			public static readonly int reactTrigger = Animator.StringToHash("react");
			public static readonly int altarPlugTrigger = Animator.StringToHash("altar plug");
			public Animator animator;

			public void setTrigger(int _hash)
			{
				animator.SetTrigger(_hash);
			}

			public void playState(int _hash)
			{
				animator.Play(_hash);
			}
		}

		public enum Mode
		{
			Default,
			InfiniteFall
		}

		public AnimParams animParams;

		[SerializeField]
		private StateMachine states;
		[SerializeField, Header("internal")]
		private BoxCameraSubject subject;

		protected override void Start()
		{
			base.Start();
			initState();
		}

		protected override void Update()
		{
			base.Update();
			states.update(Time.deltaTime);
		}

		/// <summary>
		/// The `InfiniteFall` check comes first, so such a rune never starts consumed even when its
		/// archive holds true.
		/// </summary>
		private void initState()
		{
			states.init(this);
			if (mode == Mode.InfiniteFall)
			{
				states.current = states.idle;
				return;
			}
			if (skipToConsumed.matchesCurrentSaveStrict || (archive.hasPersistent && archive.persistent))
			{
				states.current = states.consumed;
				return;
			}
			states.current = states.idle;
		}

		/// <summary>
		/// Only a beginning touch counts, and a consumed rune ignores it. The toucher first answers
		/// a `RuneReactQuery`, and only if it accepts is the react event sent. The rune's own state
		/// is not changed here.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (_data.state != TriggerData.State.BeginTouch)
			{
				return;
			}
			if (states.current == states.consumed)
			{
				return;
			}
			var query = new RuneReactQuery();
			query.sender = this;
			_data.activator.sendEvent(query);
			if (query.acceptQuery)
			{
				var readEvent = new RuneReactEvent();
				readEvent.sender = this;
				_data.activator.sendEvent(readEvent);
			}
		}

		/// <summary>
		/// A second path event while already following is ignored, so it cannot restart the path.
		/// Parameters are written before the switch because `onStateEnter` reads them.
		/// </summary>
		void IEventListener<FollowPathEvent>.onEvent(FollowPathEvent _data)
		{
			if (states.current == states.consumed)
			{
				return;
			}
			if (states.current == states.followPath)
			{
				return;
			}
			states.followPath.param.path = _data.path;
			states.followPath.param.isInitOnPath = _data.initTargetOnPathBegin;
			states.current = states.followPath;
		}

		/// <summary>
		/// Counts how many times the rune has landed on a path; it is never reset in this class.
		/// </summary>
		public int followPathCount { get { return states.followPath.followCount; } }

		void IEventListener<RuneReachSlotEvent>.onEvent(RuneReachSlotEvent _data)
		{
			if (states.current == states.consumed)
			{
				return;
			}
			if (states.current == states.headingAltar)
			{
				return;
			}
			states.headingAltar.param.slot = _data.altar.getSlot(slotId);
			// This must be evaluated before the switch below. `followPath.dir` reads `param.path`,
			// which the follow-path exit step resets to null. Reading the path tangent lets the
			// Bezier start in the direction the rune was already moving; from any other state it
			// starts straight up.
			states.headingAltar.param.dir = states.current == states.followPath ? states.followPath.dir : Vector2.up;
			states.headingAltar.param.cutsceneDriven = _data.cutsceneDriven;
			states.current = states.headingAltar;
		}

		public FeedbackController moveIdleFeedback
		{
			get
			{
				return mode == Mode.InfiniteFall ? bank.moveIdleFake : bank.moveIdle;
			}
		}

		public FeedbackController moveFeedback
		{
			get
			{
				return mode == Mode.InfiniteFall ? bank.moveFake : bank.move;
			}
		}

		[System.Serializable]
		protected class StateIdle : BaseState
		{
			/// <summary>
			/// Float power 1 gives the idle hover. Only `InfiniteFall` runes start the idle move
			/// feedback here.
			/// </summary>
			public override void onStateEnter()
			{
				base.onStateEnter();
				owner.animParams.setTrigger(AnimParams.idleTrigger);
				owner.floatingObject.powerTarget = 1;
				if (owner.mode == Mode.InfiniteFall)
				{
					owner.feedbackPlayer.play(owner.moveIdleFeedback);
				}
			}
		}

		[System.Serializable]
		protected class StateConsumed : BaseState
		{
			/// <summary>
			/// Marks the rune as saved-consumed and deactivates its object, which also stops Update
			/// from driving the machine. It also unregisters the camera subject that the
			/// follow-path state may have registered.
			/// </summary>
			public override void onStateEnter()
			{
				base.onStateEnter();
				owner.writeArchive(true);
				owner.feedbackPlayer.stop(owner.moveIdleFeedback);
				owner.floatingObject.powerTarget = 0;
				owner.gameObject.SetActive(false);
				Manager.camera.unregister(owner.subject);
			}
		}

		[System.Serializable]
		protected class StateHeadingAltar : BaseState
		{
			public struct StateParameters
			{
				public Vector2 dir;
				public AltarSlot slot;
				public bool cutsceneDriven;
				/// <summary>
				/// Only the slot and cutscene flag are cleared; `dir` is overwritten on each
				/// `RuneReachSlotEvent` anyway.
				/// </summary>
				public void reset()
				{
					slot = null;
					cutsceneDriven = false;
				}
			}

			public StateParameters param;

			public float speedMax = 10;
			public float speedIncreaseFactor = 0.9f;
			public float speedDeacreaseFactor = 0.9f;

			private Bezier43 path;
			private float distance;
			private float distanceMax;

			public override void onStateEnter()
			{
				base.onStateEnter();
				// Builds the curve from the rune's position and entry direction to the slot,
				// arriving pointing up.
				path = Bezier43.fromPointsAnDir(owner.transform.position2d(), param.dir, param.slot.transform.position2d(), Vector2.up, 0.5f);
				distance = 0;
				// This arc-length estimate turns travelled distance into the curve's 0–1 parameter
				// below.
				distanceMax = path.evaluateLength(8, 0.125f);
				owner.feedbackPlayer.play(owner.moveIdleFeedback);
				owner.floatingObject.powerTarget = 0;
			}

			public override void onStateExit()
			{
				base.onStateExit();
				param.reset();
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				// Speed eases toward `speedMax`. For example, at speed 10 and dt 0.02 the distance
				// grows by 0.2; with a 4-unit curve, progress becomes 0.05. Progress is clamped so
				// an overshoot still lands exactly on the slot.
				owner.speed = Math2d.interpolateTo(owner.speed, speedMax, _dt, speedDeacreaseFactor);
				distance += owner.speed * _dt;
				float progress01 = Mathf.Clamp01(distance / distanceMax);
				owner.transform.position2d(path.getPos(progress01));
				// The slot is notified first. The rune then switches to consumed, which writes the
				// archive and deactivates the object. The plug trigger and enter-altar feedback
				// are issued after that switch.
				if (distance > distanceMax)
				{
					param.slot.onRuneActivation(owner, param.cutsceneDriven);
					owner.states.current = owner.states.consumed;
					owner.animParams.setTrigger(AnimParams.altarPlugTrigger);
					owner.feedbackPlayer.stop(owner.moveFeedback);
					owner.feedbackPlayer.play(owner.bank.enterAltar);
				}
			}
		}

		[System.Serializable]
		protected class StateFollowPath : BaseState
		{
			/// <summary>
			/// Sub-state inside path following. `Idle` and `TravelInBackground` do nothing per
			/// frame.
			/// </summary>
			private enum State
			{
				Idle,
				ReachPath,
				Follow,
				FollowCutsceneCursor,
				TravelInBackground,
			}
			public struct StateParameters
			{
				public bool isInitOnPath;
				public CinematicPath path;
				public bool isCutsceneCursorDriven;
				public void reset()
				{
					isInitOnPath = false;
					path = null;
					isCutsceneCursorDriven = false;
				}
			}

			public StateParameters param;
			/// <summary>
			/// When true, entering this state registers the rune's camera subject and puts the
			/// player AI into `Wait` mode.
			/// </summary>
			public bool takeControlOneCameraAndPlayer = true;

			public float speedMax = 10;
			public float speedIncreaseFactor = 0.9f;
			public float speedDeacreaseFactor = 0.9f;

			private Vector2 target;
			private State state;
			private float distance;
			private float distanceMax;

			private float targetSpeed;

			public int followCount
			{
				get;
				private set;
			}

			/// <summary>
			/// Progress (0–1) pushed by the cutscene cursor's `onMove`; it is read only in the
			/// `FollowCutsceneCursor` sub-state.
			/// </summary>
			public float cutsceneCursorDriven
			{
				get;
				set;
			}

			public override void onStateEnter()
			{
				base.onStateEnter();
				// The rune joins the path at the point closest to it. `ReachPath` flies there
				// first unless the caller says it already starts on the path.
				distance = param.path.getClosestDistance(owner.transform.position2d());
				distanceMax = param.path.ribbon.totalLength;
				target = param.path.getWorldPos2dAtDistance(distance);
				// Writing the archive this early means a reload after this point starts the rune
				// consumed.
				owner.writeArchive(true);
				var ldPage = Manager.world.findLdPage(owner.gameObject.scene);
				// The altar is looked up through the level page's region branch; it is null when
				// no page is found for the scene.
				var altar = ldPage ? AltarManager.getAltar(ldPage.region.id.branchId()) : null;
				if (altar)
				{
					altar.onRuneWillActivateSlot(owner);
				}
				if (param.isCutsceneCursorDriven)
				{
					state = State.FollowCutsceneCursor;
				}
				// Final choice of sub-state: a rune not on the path always goes to `ReachPath`.
				// Otherwise it enters `Follow` or cursor following, and that arrival counts as one
				// follow.
				if (!param.isInitOnPath)
				{
					state = State.ReachPath;
				}
				else
				{
					state = param.isCutsceneCursorDriven ? State.FollowCutsceneCursor : State.Follow;
					followCount += 1;
				}
				targetSpeed = speedMax;
				if (takeControlOneCameraAndPlayer)
				{
					Manager.camera.register(owner.subject, true);
					Manager.main.player.ai.beginControl(PlayerAI.Mode.Wait);
				}
				owner.animParams.setTrigger(AnimParams.reactTrigger);
				owner.feedbackPlayer.play(owner.moveIdleFeedback);
				owner.floatingObject.powerTarget = 5;
				owner.feedbackPlayer.play(owner.moveFeedback);
			}

			/// <summary>
			/// The path tangent at the current distance; it needs `param.path`, so it is only valid
			/// while this state is active.
			/// </summary>
			public Vector2 dir
			{
				get
				{
					return param.path.getWorldDir2dAtDistance(distance);
				}
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				switch (state)
				{
					case State.FollowCutsceneCursor:
					{
						// The distance comes straight from the cursor's progress. For example,
						// 0.25 on a 40-unit path gives distance 10.
						distance = cutsceneCursorDriven * param.path.ribbon.totalLength;
						Vector2 interpTarget = param.path.getWorldPos2dAtDistance(distance);
						owner.transform.position2d(interpTarget);
						break;
					}
					case State.ReachPath:
					{
						// The rune accelerates with `speedIncreaseFactor` and moves at constant
						// speed toward the path point. When the helper reports arrival, following
						// starts and is counted.
						owner.speed = Math2d.interpolateTo(owner.speed, targetSpeed, _dt, speedIncreaseFactor);
						Vector2 pos = owner.transform.position2d();
						if (Math2d.interpolateConstantTo(pos, target, _dt, owner.speed, out pos))
						{
							state = State.Follow;
							followCount += 1;
						}
						owner.transform.position2d(pos);
						break;
					}
					case State.Follow:
					{
						owner.speed = Math2d.interpolateTo(owner.speed, targetSpeed, _dt, speedDeacreaseFactor);
						distance += owner.speed * _dt;
						// After passing the path's length the sub-state parks in `Idle`. The rune
						// stays in this state until another event, such as reaching a slot, moves
						// it on.
						if (distance > distanceMax)
						{
							state = State.Idle;
						}
						Vector2 interp = param.path.getWorldPos2dAtDistance(distance);
						owner.transform.position2d(interp);

						break;
					}
					case State.Idle:
						break;
					case State.TravelInBackground:
						break;
				}
			}

			public override void onStateExit()
			{
				base.onStateExit();
				param.reset();
			}
		}

		/// <summary>
		/// When this strictly matches the current save, the rune starts consumed regardless of its
		/// own archive.
		/// </summary>
		public QuestProgressEvaluator skipToConsumed;

		/// <summary>
		/// Ignored outside play mode and while already following. The rune is marked as
		/// cursor-driven and on-path, so it enters `FollowCutsceneCursor` directly.
		/// </summary>
		void ICutsceneCursorMove.onMoveBegin(CutsceneCursorMoveData _data)
		{
			if (!Application.isPlaying)
			{
				return;
			}
			if (states.current == states.followPath)
			{
				return;
			}
			states.followPath.param.isCutsceneCursorDriven = true;
			states.followPath.param.path = _data.path;
			states.followPath.param.isInitOnPath = true;
			states.current = states.followPath;
		}

		/// <summary>
		/// Only stores the progress; the follow-path update turns it into a position each frame.
		/// </summary>
		void ICutsceneCursorMove.onMove(CutsceneCursorMoveData _data, float _moveProgress01)
		{
			if (!Application.isPlaying)
			{
				return;
			}
			states.followPath.cutsceneCursorDriven = _moveProgress01;
		}

		void ICutsceneCursorMove.onMoveEnd(CutsceneCursorMoveData _data) { }
	}
}
