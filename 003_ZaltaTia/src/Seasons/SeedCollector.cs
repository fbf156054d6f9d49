/*
 * A seed collector run by its own small state machine: closed idle, attracting a seed, and seeded
 * with its waterfall. When another object touches the trigger and accepts a `SeedCollectorQuery`,
 * the collector attracts it. It sends a Start event, turns the wind on and plays the open
 * animation. Once the object is within 0.5 of the collector point it becomes seeded: the
 * attraction ends with an End event, wind off and closed animation. The waterfall and vortex then
 * appear and a reveal event goes out. States get their owner in Awake, the first state is set in
 * Start, and `startActivated` jumps straight to seeded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZaltaTia;
using Swing;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Sent to the touching object, which accepts by calling `takeQuery`. `transmitQuery` forwards
	/// the same query to another object and counts each hop.
	/// </summary>
	public class SeedCollectorQuery : EventData
	{
		public SeedType seedType;

		public void takeQuery()
		{
			queryAccepted = true;
		}
		public bool queryAccepted { get; private set; }

		public void transmitQuery(GameObject _transmitSender)
		{
			transmitQueryCount += 1;
			_transmitSender.sendEvent(this);
		}
		public int transmitQueryCount { get; private set; }
	}
	/// <summary>
	/// Tells the attracted object when attraction starts and ends, with the point it is pulled to.
	/// </summary>
	public class SeedCollectorEvent : EventData
	{
		public enum State
		{
			Start,
			End
		}
		public Transform collecTransform;
		public State state;
	}
	public class CollectorRevealEvent : EventData
	{
		public int index;
	}

	public abstract class SeedCollector : BaseMonoBehaviour, IEventListener<TriggerData>, IArchiveClient
	{
		private class Archive : PersistentArchive<bool> { }
		private readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive { get { return archive; } }

		private static class AnimStates
		{
			public static readonly int open = Animator.StringToHash("open");
			public static readonly int closed = Animator.StringToHash("closed");
		}

		private void writeArchive()
		{
		}

		[System.Serializable]
		protected abstract class State
		{
			public virtual void init(SeedCollector _owner)
			{
				owner = _owner;
			}

			protected SeedCollector owner
			{
				get; private set;
			}

			/// <summary>
			/// Seconds since the last transition; the `current` setter resets it.
			/// </summary>
			protected float timeInState
			{
				get
				{
					return owner.states.currentStateTimer;
				}
			}

			public virtual void onStateEnter() { }
			public virtual void onStateExit() { }
			public virtual void onStateUpdate(float _dt) { }

			protected StateList states
			{
				get { return owner.states; }
			}
		}

		[System.Serializable]
		protected class StateList
		{
			public StateAttractingSeed attractingSeed;
			public StateIdleClose idleClose;
			public StateSeededWaterfall idleSeededWaterfall;

			public float currentStateTimer
			{
				get;
				private set;
			}

			private State m_previous;

			[NotNull]
			private State m_current;

			[NotNull]
			public State current
			{
				get
				{
					return m_current;
				}

				// Assigning the same state does nothing. Otherwise the old state exits before the
				// timer resets, previous is recorded, and then the new state enters.
				// `setFirstState` must have run first, since exit is called on the old value.
				set
				{
					DebugExt.AssertException(value != null, "don't set currentState to null!");
					if (m_current == value)
						return;

					m_current.onStateExit();
					currentStateTimer = 0;
					m_previous = m_current;
					m_current = value;
					m_current.onStateEnter();
				}
			}

			public State previous
			{
				get { return m_previous; }
			}

			/// <summary>
			/// The state update runs before the timer grows, so a state's first update sees 0.
			/// </summary>
			internal void update(float _dt)
			{
				current.onStateUpdate(_dt);
				currentStateTimer += _dt;
			}

			/// <summary>
			/// Sets the starting state without an exit call or timer reset.
			/// </summary>
			public void setFirstState([NotNull] State _state)
			{
				m_current = _state;
				m_current.onStateEnter();
			}
		}

		[System.Serializable]
		protected class StateAttractingSeed : State
		{
			public GameObject attractingObject
			{
				get;
				set;
			}

			public override void onStateEnter()
			{
				base.onStateEnter();
				attractingObject.sendEvent(new SeedCollectorEvent()
				{
					state = SeedCollectorEvent.State.Start,
					collecTransform = owner.collectorPoint
				});

				owner.wind.powerFromController = 1.0f;
				owner.animState = AnimStates.open;
			}

			public override void onStateExit()
			{
				base.onStateExit();
				attractingObject.sendEvent(new SeedCollectorEvent()
				{
					state = SeedCollectorEvent.State.End,
					collecTransform = owner.collectorPoint
				});
				owner.wind.powerFromController = 0.0f;
				owner.animState = AnimStates.closed;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				var attractingPos = attractingObject.transform.position2d();
				var collectorPos = owner.collectorPoint.position2d();

				// The object counts as collected within 0.5 units; reaching it ends the attraction
				// by entering the seeded state.
				if (attractingPos.approx(collectorPos, 0.5f))
				{
					states.current = states.idleSeededWaterfall;
				}
			}
		}

		[System.Serializable]
		protected class StateIdleClose : State
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				// Only the wind is turned off; the animation state is left as it was.
				owner.wind.powerFromController = 0.0f;
			}
		}

		[System.Serializable]
		protected class StateSeededWaterfall : State
		{
			public Waterfall waterfall;
			public PlayerVortex vortex;
			public LinkEventSender revealObject;
			public int revealIndex;

			/// <summary>
			/// The waterfall and vortex are hidden at Awake so they only appear once seeded.
			/// </summary>
			public override void init(SeedCollector _owner)
			{
				base.init(_owner);
				hide();
			}

			public override void onStateEnter()
			{
				base.onStateEnter();
				show();
			}

			private void hide()
			{
				if(waterfall)
					waterfall.hide();
				if(vortex)
					vortex.gameObject.SetActive(false);
			}

			private void show()
			{
				owner.StartCoroutine(showSequence());
			}

			/// <summary>
			/// Runs on the owner because states are not components. It waits for the waterfall's
			/// appear duration before the vortex and reveal. Without a waterfall, both happen in
			/// the same frame.
			/// </summary>
			private IEnumerator showSequence()
			{
				if(waterfall)
				{
					float animTime = waterfall.appear();
					yield return new WaitForSeconds(animTime);
				}
				if(vortex)
				{
					vortex.gameObject.SetActive(true);
				}
				// The reveal event is sent only when the sender has links.
				if (!revealObject.links.isNullOrEmpty())
				{
					var e = new CollectorRevealEvent();
					e.index = revealIndex;
					e.sender = owner;
					revealObject.sendEvent(e);
				}
			}
		}

		[SerializeField]
		private StateList states;

		[System.NonSerialized]
		private State[] stateArray;

		[TooltipAttribute("is true, then it will reveal stuff from the begining")]
		public bool startActivated;

		[Header("internal")]
		public Wind wind;
		public Transform collectorPoint;
		public Animator animator;

		/// <summary>
		/// Every state gets its owner before any state enters. Awake runs this so the transitions
		/// made in Start work.
		/// </summary>
		private void initStates()
		{
			stateArray = new State[]
			{
				states.idleClose,
				states.idleSeededWaterfall,
				states.attractingSeed,
			};
			foreach(var s in stateArray)
			{
				s.init(this);
			}
		}

		private void selectFirsState()
		{
			states.setFirstState(states.idleClose);
		}

		private int m_animState;
		/// <summary>
		/// Skips `Play` when the same hash is set again, so repeated assignments don't restart the
		/// animation.
		/// </summary>
		private int animState
		{
			set
			{
				if(m_animState == value)
				{
					return;
				}
				m_animState = value;
				animator.Play(value);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			initStates();
		}

		protected override void Start()
		{
			base.Start();
			selectFirsState();
			// The collector still enters `idleClose` first (wind off), then switches to seeded,
			// which shows the waterfall.
			if(startActivated)
			{
				states.current = states.idleSeededWaterfall;
			}
		}

		protected override void Update()
		{
			base.Update();
			states.update(Time.deltaTime);
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			// The collector ignores its own touches. Because it also ignores the attracting and
			// seeded states, only `idleClose` can start an attraction, and only when the toucher
			// accepts the query.
			if (_data.activator == gameObject)
			{
				return;
			}

			if (states.current == states.attractingSeed)
			{
				return;
			}
			if (states.current == states.idleSeededWaterfall)
			{
				return;
			}

			var query = new SeedCollectorQuery();
			query.sender = this;
			_data.activator.sendEvent(query);
			if(query.queryAccepted)
			{
				states.attractingSeed.attractingObject = _data.activator;
				states.current = states.attractingSeed;
			}
		}
	}
}
