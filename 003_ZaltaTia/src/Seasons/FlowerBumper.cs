/*
 * Opens or closes a flower bumper by season. Activation queries report a mismatch between the
 * current state and the season mask, and activation switches to the state the activator's season
 * calls for. Each state change is written to the persistent archive, which Start reads back
 * together with startOpen.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class FlowerBumper : BaseMonoBehaviour, IEventListener<BounceEvent>, IActivableGpe, IArchiveClient
	{
		private enum State {
			/// <summary>
			/// Invalid is the default value of state, so the first goToState from initState is not
			/// skipped.
			/// </summary>
			Invalid,
			Open,
			Close
		}
		
		public SeasonMask openSeasonMask;
		private State state;
		public bool startOpen = false;
		
		public BounceTrigger bounceTrigger;
		public AnimParam bumper;
		
		[Serializable] public class AnimParam {
			public Animator animator;
			public static readonly int activate = Animator.StringToHash("activate");
			public static readonly int inactivate = Animator.StringToHash("inactivate");
			public static readonly int bump = Animator.StringToHash("bump");
		}
		
		private class Archive : PersistentArchive<bool> {}
		private readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive => this.archive;
		/// <summary>
		/// The archive holds true for Open and false otherwise.
		/// </summary>
		void writeArchive() {
			this.archive.persistent = state == State.Open;
		}

		protected override void Start() {
			base.Start();
			this.initState();
		}

		void initState() {
			// Opens when startOpen is set or a true value was archived; with no archive and
			// startOpen unset, the bumper starts closed.
			var state = this.startOpen || 
			            (archive.hasPersistent && archive.persistent) 
				? State.Open : State.Close;
			goToState(state, true);
		}

		void goToState(State _state, bool _instant = false) {
			if (state == _state) {
				return;
			}

			state = _state;
			this.writeArchive();
			
			bounceTrigger.enabled = state != State.Open;
			switch (state) {
				case State.Close:
					this.bumper.animator.SetTrigger(AnimParam.inactivate);
					this.bounceTrigger.enabled = false;
					break;
				case State.Open:
					this.bumper.animator.SetTrigger(AnimParam.activate);
					this.bounceTrigger.enabled = true;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}		
		
		void IEventListener<BounceEvent>.onEvent(BounceEvent _data) {
			// The bump animation plays only while open.
			if (state != State.Open) {
				return;
			}

			this.bumper.animator.SetTrigger(AnimParam.bump);
		}
		
		ActivableGpeQueryResult IActivableGpe.queryActivation() {
			// Returns SeasonActivation only when the state disagrees with the current season, that
			// is, open outside the mask or closed inside it.
			switch (state) {
				case State.Open:
					if (!this.openSeasonMask.hasFlag(Manager.seasons.season)) {
						return ActivableGpeQueryResult.SeasonActivation;
					}
					break;
				case State.Close:
					if (this.openSeasonMask.hasFlag(Manager.seasons.season)) {
						return ActivableGpeQueryResult.SeasonActivation;
					}
					break;
			}
			
			return ActivableGpeQueryResult.Discard;
		}

		void IActivableGpe.onActivation(GpeActivator _activator, Action _activationDoneCallback) {
			// Uses the activator's season rather than the global one, then reports completion at
			// once since the change waits on nothing.
			var open = this.openSeasonMask.hasFlag(_activator.season);
			this.goToState(open ? State.Open : State.Close);
			_activationDoneCallback();
		}

		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator) {
			return false;
		}
	}
}
