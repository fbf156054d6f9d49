/*
 * Grass patch whose child blades grow or retract with the seasons and with activations, saving its
 * state in a persistent archive and restoring it instantly at start. Every state change goes
 * through goToState, which writes the archive and then drives the blades. Animated changes wait
 * until all blades have stopped moving before telling the revealed objects to show or hide.
 * Activation comes either through the GPE activation queries or, when useGpeActivation is off,
 * through season transition callbacks. Fog reports make every activation query discard.
 */
using UnityEngine;
using System.Collections;

namespace ZaltaTia.Seasons
{
	public abstract class TallGrass :
		BaseMonoBehaviour,
		IActivableGpe,
		IArchiveClient,
		ISeasonTransitionStartListener,
		IEventListener<FogBlockEvent>
	{
		private class Archive : PersistentArchive<State>
		{
		}

		private readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive { get { return this.archive; } }

		[Tooltip("determine the window where the grass should be in world")]
		public QuestProgressEvaluator inWorld;

		public bool useGpeActivation = true;
		public SeasonMask rectractMask = SeasonMask.Winter;
		public SeasonMask growMask = SeasonMask.Summer;
		public Vector2 delayReaction;
		public GameObject[] revealedObjects;

		public FeedbackPlayer feedbackPlayer;

		private TallGrassBlade[] blades;

		enum State
		{
			Invalid,
			Retracted,
			Grown,
			NotAvailable
		}
		/// <summary>
		/// Starts as Invalid so the first goToState from initState always passes the same-state
		/// check and applies the blades.
		/// </summary>
		private State state = State.Invalid;

		/// <summary>
		/// Set only by FogBlockEvent; while true, queryActivation returns Discard.
		/// </summary>
		bool inFog = false;

		private void writeArchive()
		{
			this.archive.persistent = this.state;
		}

		private void goToState(State _state, bool _instant = false)
		{
			// A repeated request does nothing, so blades are not restarted and the archive is not
			// rewritten.
			if (this.state == _state)
				return;
			this.state = _state;
			// The archive is written before the blades move, so a save made mid-animation already
			// holds the target state.
			this.writeArchive();

			switch (this.state)
			{
			case State.Retracted:
				if (_instant)
				{
					foreach(TallGrassBlade blade in this.blades)
						blade.retract(0f, true);
					// Instant changes snap every blade and send the reveal event right away, with
					// no coroutine.
					this.sendRevealEvent();
				}
				else
				{
					// Each blade gets its own random delay, so the blades start at staggered
					// times.
					foreach(TallGrassBlade blade in this.blades)
						blade.retract(this.nextDelay());
					this.StartCoroutine(this.sendEventAfterBladeMove());
				}
			break;

			case State.Grown:
				if (_instant)
				{
					foreach(TallGrassBlade blade in this.blades)
						blade.grow(0f, true);
					this.sendRevealEvent();
				}
				else
				{
					foreach(TallGrassBlade blade in this.blades)
						blade.grow(this.nextDelay());
					this.StartCoroutine(this.sendEventAfterBladeMove());
				}

				break;

			case State.NotAvailable:
				// NotAvailable hides the blades and sends no reveal event.
				foreach(TallGrassBlade blade in this.blades)
					blade.hide();
				break;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Blades are collected again on each enable, so later changes to the child blades are
			// picked up.
			this.blades = this.GetComponentsInChildren<TallGrassBlade>();

			// Season transitions reach this component only when GPE activation is off, because
			// only then is it registered with the seasons manager.
			if(!useGpeActivation)
				Manager.seasons.register(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if(!useGpeActivation)
				Manager.seasons.unregister(this);
		}

		protected override void Start()
		{
			base.Start();
			this.initState();
		}

		private void initState()
		{
			// Out of the quest window, the patch is hidden whatever the archive holds.
			if (!this.inWorld.matchesCurrentSave)
			{
				this.goToState(State.NotAvailable, true);
				return;
			}

			// With no archived value the grass starts grown; instant means no animation and no
			// staggered delays.
			this.goToState(this.archive.hasPersistent ? this.archive.persistent : State.Grown, true);
		}

		private void sendRevealEvent()
		{
			if (this.revealedObjects.isNullOrEmpty())
				return;

			// Grown grass shows the revealed objects and retracted grass hides them.
			var state = (this.state == State.Grown) ?
				RevealEvent.State.Show : RevealEvent.State.Invisible;

			var revealEvent = new RevealEvent { sender = this, state = state };
			foreach (var revealedObject in this.revealedObjects)
				revealedObject.sendEvent(revealEvent);
		}

		#region ISeasonListener implementation

		void ISeasonTransitionStartListener.onSeasonTransitionStart(Season _from, Season _to)
		{
			// When the new season is outside the grow mask, only the highlight is refreshed;
			// otherwise the grass animates to Grown unless it is already grown.
			if(!_to.hasFlag(this.growMask))
			{
				this.checkInteractFeedback(_to);
				return;
			}

			this.goToState(State.Grown);

			this.checkInteractFeedback(_to);
		}

		#endregion

		private IEnumerator sendEventAfterBladeMove()
		{
			// Polls once per frame. With no blades the loop exits at once and the event is sent in
			// the same call.
			while(!this.allBladesMoveDone)
				yield return Wait.forNextFrame;
			this.sendRevealEvent();
		}

		private bool allBladesMoveDone
		{
			get
			{
				foreach(var blade in blades)
				{
					if(blade.isMoving)
						return false;
				}
				return true;
			}
		}

		private float nextDelay()
		{
			// Random.value is in [0,1], so the delay falls between delayReaction.x and .y; for
			// example with (0.2, 0.8) and a random value of 0.5 it is 0.5 s.
			return Mathf.Lerp(this.delayReaction.x, this.delayReaction.y, Random.value);
		}

		private void checkInteractFeedback(Season _season)
		{
			if (!Manager.feedback.allowHighlightInteraction)
				return;

			var highlightFeedback = Feedback.bank.generic.highlightInteraction;

			// The highlight is wanted only when a yap could retract the grass, meaning it is grown
			// and the season is in the retract mask.
			var highlight =
				this.state == State.Grown && _season.hasFlag(this.rectractMask)
				? true : false;

			bool playing = this.feedbackPlayer.isPlaying(highlightFeedback);

			if (highlight == true && playing == false)
				this.feedbackPlayer.play(highlightFeedback);
			else if (highlight == false)
			{
				// Stops only a highlight that is actually playing; a highlight that is already
				// playing is not restarted.
				if (playing == true)
					this.feedbackPlayer.stop(highlightFeedback);
			}
		}

		ActivableGpeQueryResult IActivableGpe.queryActivation()
		{
			if(!useGpeActivation)
				return ActivableGpeQueryResult.Discard;

			// Fog blocks every activation, whatever the state or season.
			if (this.inFog)
				return ActivableGpeQueryResult.Discard;

			var season = Manager.seasons.season;
			switch(this.state)
			{
			case State.NotAvailable:
				return ActivableGpeQueryResult.Discard;

			case State.Retracted:
				// Retracted grass asks for a season activation once the season is in the grow
				// mask, and grown grass asks for a yap activation in the retract mask; every other
				// case discards.
				if(season.hasFlag(this.growMask))
					return ActivableGpeQueryResult.SeasonActivation;
				break;
	
			case State.Grown:
				if(season.hasFlag(this.rectractMask))
					return ActivableGpeQueryResult.YapActivation;
				break;
			}

			return ActivableGpeQueryResult.Discard;
		}

		void IActivableGpe.onActivation(GpeActivator _activator, System.Action _activationDoneCallback)
		{
			switch(_activator.activationType)
			{
			case GpeActivator.ActivationType.Yap:
				this.goToState(State.Retracted);
				break;

			case GpeActivator.ActivationType.Season:
				this.goToState(State.Grown);
				break;
			}

            // The callback runs synchronously, before the blade animations finish.
            _activationDoneCallback.Invoke();
		}

		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator)
		{
			// Cancels a pending yap when the season has left the retract mask while the grass is
			// still grown.
			if(_activator.activationType == GpeActivator.ActivationType.Yap)
			{
				switch(this.state)
				{
				case State.Grown:
					var season = Manager.seasons.season;
					if(!season.hasFlag(this.rectractMask))
						return true;
					break;
				}
			}

			return false;
		}

		public void cutscene_appear()
		{
			if (!Application.isPlaying)
				return;

			// Only grass hidden as NotAvailable can be made to appear, and it grows with
			// animation.
			if (state != State.NotAvailable)
				return;

			this.goToState(State.Grown);
		}

		void IEventListener<FogBlockEvent>.onEvent(FogBlockEvent _event)
		{
			this.inFog = _event.inFog;
		}
	}
}
