/*
 * A bumper item whose state is written to a persistent archive on every state change and restored
 * instantly at Start, defaulting to Corrupted. Bouncing on it while ReadyToRepulseCorruption
 * clears it and starts the liana's next run from its attach point. Its bounce trigger stays off
 * while it is Corrupted.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class LianaBumper : LianaItem, IEventListener<BounceEvent>, IArchiveClient
	{
		public BounceTrigger bounceTrigger;
		public Animator animator;

		public bool isTriggerringSoundscape;
		[DependsOn("isTriggerringSoundscape")]
		public SoundscapeFadeTrigger.TriggerSoundscapeId soundScapeTriggerId;

		private readonly Archive archive = new Archive();
		class Archive : PersistentArchive<State>{}

		BaseArchive IArchiveClient.archive { get { return archive; } }

		void writeArchive()
		{
			archive.persistent = state;
		}


		protected override void Start()
		{
			dummy_Start();
			initState();
		}

		private void initState()
		{
			State initState = State.Invalid;
			if(archive.hasPersistent) initState = archive.persistent;
			if(initState == State.Invalid) initState = State.Corrupted;

			goToState(initState, true);
		}

		protected override State getArchiveInitState()
		{
			if(!archive.hasPersistent) return State.Corrupted;
			return archive.persistent;
		}

		protected override void setArchiveInitState(State _state)
		{
			archive.persistent = _state;
		}

		/// <summary>
		/// When Uncorrupted is reached through a bounce, no clip plays here, because the bounce
		/// handler plays the bump clip; Invalid throws.
		/// </summary>
		protected override void onStateEnter(State _state, State _statePrev, bool _instant)
		{
			writeArchive();

			bounceTrigger.enabled = (state != State.Corrupted);

			switch (state)
			{
				case State.Corrupted:
					animator.Play("idle deactivated");
					break;
				case State.ReadyToRepulseCorruption:
					if(isTriggerringSoundscape) SoundscapeFadeTrigger.onTriggerEvent(soundScapeTriggerId);
					animator.Play("deactivated to activable");
					break;
				case State.Uncorrupted:
					if(_instant)
					{
						animator.Play("idle activated");
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		void IEventListener<BounceEvent>.onEvent(BounceEvent _data)
		{
			// The state is set before repulseCorruption, so the archive already holds Uncorrupted
			// when the liana marks the next item ready.
			if(state == State.ReadyToRepulseCorruption)
			{
				goToState(State.Uncorrupted);
				repulseCorruption();
				animator.Play("bump activable");
			}
			else
				animator.Play("bump activated");
		}
	}
}
