/*
 * Drives a fear object through a small state machine: idle, idle without grab, consumed, moving to
 * a target, and spawning a bumper pattern. StateList holds one instance of each state and switches
 * between them through its current setter. That setter runs exit on the old state, resets the
 * shared timer, records the previous state and runs enter on the new one. Awake must give every
 * state its owner before idle is entered, and Update advances the current state and then its
 * timer. A trigger enter while idle reports a direct grab to the nightmare hub gameplay area.
 */
using System;
using UnityEngine;
using Engine = ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class SpiritFear : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		[HeaderAttribute("internal")]
		public AnimParams animParams;

		public enum StateId
		{
			Idle,
			IdleNoGrab,
			Consumed,
			/// <summary>
			/// These aliases share the values of Idle and Consumed, so goToState treats them
			/// exactly like those states.
			/// </summary>
			GrabbableInHub = Idle,
			/// <summary>
			/// Entered instantly, Consumed only hides the fear.
			/// </summary>
			HiddenInHub = Consumed
		}

		public FeedbackPlayer feedbackPlayer;

		public FearFeedbackBank bank;

		[Serializable]
		public class AnimParams
		{
			public Animator animator;
		}

		[SerializeField]
		private StateList states;
		[NonSerialized]
		private State[] stateArray;

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (_data.state != TriggerData.State.Enter)
				return;
			// Only the idle state reacts; IdleNoGrab and the other states ignore trigger enters.
			if (states.current != states.idle)
				return;
			Manager.gameplay.nightmareHub.onEvent(NightmareHubGameplayArea.Event.GrabFearDirectlyInHub);
		}

		public RendererParticleSpawner rendererParticleSpawner;

		private void initStates()
		{
			// init stores the owner that each state reads, so this must run before any state is
			// entered.
			stateArray = new State[] { states.idle, states.idleNoGrab, states.consumed, states.reachTarget, states.spawnPattern };
			foreach (var it in stateArray)
				it.init(this);
		}

		protected override void OnEnable()
		{
			base.dummy_OnEnable();
			if (rendererParticleSpawner)
				rendererParticleSpawner.play();
		}

		protected override void OnDisable()
		{
			base.dummy_OnDisable();
			if (rendererParticleSpawner)
				rendererParticleSpawner.stop(false);
		}

		protected override void Awake()
		{
			base.dummy_Awake();

			initStates();
			// setFirstState enters idle without an exit call, because no state is current yet.
			states.setFirstState(states.idle);
		}

		protected override void Update()
		{
			base.dummy_Update();

			states.update(Time.deltaTime);
		}

		public void goToState(StateId _id, bool _instant)
		{
			switch (_id)
			{
				case StateId.Consumed:
					// The instant flag is set before the switch because the state's onStateEnter
					// reads it. If that state is already current, the setter returns early, so
					// only the flag changes and enter does not run again.
					states.consumed.paramCommon.instant = _instant;
					states.current = states.consumed;
					break;

				case StateId.Idle:
					states.idle.paramCommon.instant = _instant;
					states.current = states.idle;
					break;

				case StateId.IdleNoGrab:
					states.idleNoGrab.paramCommon.instant = _instant;
					states.current = states.idleNoGrab;
					break;
			}
		}

		public void reachTarget(Transform _target)
		{
			// Ignored while already moving, so a new target cannot replace the current one
			// mid-move.
			if (states.current == states.reachTarget)
				return;
			states.reachTarget.target = _target.transform.position2d();
			states.current = states.reachTarget;
		}

		public bool isReachingTarget { get { return states.current == states.reachTarget; } }

		public bool isIdle { get { return states.current == states.idle; } }

		public void spawnPattern(SpiritBumperPattern _pattern)
		{
			if (states.current == states.spawnPattern)
				return;
			states.spawnPattern.pattern = _pattern;
			states.current = states.spawnPattern;
		}

		public void spawnPatternStop()
		{
			if (states.current != states.spawnPattern)
				return;
			states.current = states.idle;
		}

		#region states
		[Serializable]
		protected abstract class State
		{
			public ParamCommon paramCommon;

			public struct ParamCommon
			{
				public bool instant;

				public void reset()
				{
					instant = false;
				}
			}

			public void init(SpiritFear _owner)
			{
				owner = _owner;
			}

			protected SpiritFear owner { get; private set; }

			/// <summary>
			/// Reads the list's single shared timer, which counts time since the last state switch.
			/// </summary>
			protected float timeInState { get { return owner.states.currentStateTimer; } }

			protected StateList states { get { return owner.states; } }

			public virtual void onStateEnter()
			{
			}

			public virtual void onStateExit()
			{
			}

			public virtual void onStateUpdate(float _dt)
			{
			}

			protected Animator animator
			{
				get { return owner.animParams.animator; }
			}
		}

		[Serializable]
		protected class StateList
		{
			public StateIdle idle;
			public StateIdleNoGrab idleNoGrab;
			public StateConsumed consumed;
			public StateReachTarget reachTarget;
			public StateSpawnPattern spawnPattern;

			private State m_previous;
			[NotNull]
			private State m_current;

			public float currentStateTimer { get; private set; }

			[NotNull]
			public State current
			{
				get
				{
					return m_current;
				}
				set
				{
					DebugExt.AssertException(value != null, "don't set currentState to null!");
					if (m_current == value)
						return;
					// m_current must already have been set through setFirstState, or there is
					// nothing here to exit.
					m_current.onStateExit();
					currentStateTimer = 0;
					m_previous = m_current;
					m_current = value;
					m_current.onStateEnter();
				}
			}

			public State previous { get { return m_previous; } }

			/// <summary>
			/// The timer grows after the state's update, so on the first update after entering,
			/// timeInState is still 0. If onStateUpdate switches state, the new state's freshly
			/// reset timer receives this _dt at once.
			/// </summary>
			internal void update(float _dt)
			{
				current.onStateUpdate(_dt);
				currentStateTimer += _dt;
			}

			public void setFirstState([NotNull]State _state)
			{
				m_current = _state;
				m_current.onStateEnter();
			}
		}

		[Serializable]
		protected class StateIdle : State
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				owner.animParams.animator.gameObject.SetActive(true);
				owner.feedbackPlayer.play(owner.bank.idle);
			}
		}

		[Serializable]
		protected class StateIdleNoGrab : State
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				owner.animParams.animator.gameObject.SetActive(true);
				owner.feedbackPlayer.play(owner.bank.idle);
			}
		}

		[Serializable]
		protected class StateConsumed : State
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				owner.animParams.animator.gameObject.SetActive(false);
				// A non-instant consume stops the idle feedback with false, plays the grab on the
				// global player and plays the explode on this fear's player. An instant consume
				// only stops idle, passing true.
				if (!paramCommon.instant)
				{
					owner.feedbackPlayer.stop(owner.bank.idle, false);
					Manager.feedback.globalFeedbackPlayer.play(owner.bank.grab);
					owner.feedbackPlayer.play(owner.bank.explode);
				}
				else
					owner.feedbackPlayer.stop(owner.bank.idle, true);
			}
		}

		[Serializable]
		protected class StateSpawnPattern : State
		{
			public SpiritBumperPattern pattern { get; set; }

			private float minRangeTime;
			private float maxRangeTime;

			public override void onStateEnter()
			{
				base.onStateEnter();
				minRangeTime = maxRangeTime = 0;
				updateSpawnPos();
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				// Each update passes trySpawn the window from last frame's time to this frame's,
				// so consecutive windows meet end to end. The first window after entering is [0,
				// 0].
				minRangeTime = maxRangeTime;
				maxRangeTime = timeInState;
				if (pattern.trySpawn(owner.transform.position2d(), minRangeTime, maxRangeTime))
				{
					updateSpawnPos();
				}
			}

			private void updateSpawnPos()
			{
				Vector2 nextPos;
				float travelTime;
				// Only y is taken from the next spawn position; x is kept.
				if (pattern.getNextSpawnInfo(timeInState, out nextPos, out travelTime))
				{
					var pos = owner.transform.position2d();
					pos.y = nextPos.y;
					owner.transform.position2d(pos);
				}
			}
		}

		[Serializable]
		protected class StateReachTarget : State
		{
			public float speed = 10;
			public Vector2 target { get; set; }
			float duration;
			Vector2 startPos;

			public override void onStateEnter()
			{
				base.onStateEnter();
				startPos = owner.transform.position2d();
				var distance = Vector2.Distance(target, startPos);
				// For example, a distance of 5 at speed 10 gives 0.5 s. The 0.1 s floor keeps
				// duration above zero, so timeInState / duration never divides by zero when the
				// target equals the start.
				duration = Mathf.Max(distance / speed, 0.1f);
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				// t is clamped to [0,1] and eased by MathfExt.smooth before interpolating from
				// startPos to target. Once timeInState passes duration, the fear returns to idle.
				var t = Mathf.Clamp01(timeInState / duration);
				owner.transform.position2d(Vector2.Lerp(startPos, target, Engine.MathfExt.smooth(t)));
				if (timeInState > duration)
				{
					states.current = states.idle;
				}
			}
		}
		#endregion
	}
}
