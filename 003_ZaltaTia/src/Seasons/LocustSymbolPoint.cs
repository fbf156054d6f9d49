using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A point of a locust symbol. A yap near it attracts the head of the locust flock; leaving
	/// the trigger cancels the attraction. The point is active while a locust sits on it.
	/// </summary>
	public abstract class LocustSymbolPoint : BaseMonoBehaviour, IEventListener<YapStim>, IEventListener<TriggerData>
	{
		public FeedbackPlayer feedbackPlayer;
		public LocustSymbolPointFeedbackBank bank;
		[Tooltip("Where the locust lands, relative to this transform")]
		public Vector2 attractOffset;

		public Vector2 attractPosition { get { return transform.position2d() + attractOffset; } }

		public LocustSymbol symbol { get; set; }

		/// <summary>
		/// The locust over or inside this point, null when free.
		/// </summary>
		public Locust locust { get; private set; }

		/// <summary>
		/// Set by LocustManager while a symbol is being validated: yaps attract nothing then.
		/// </summary>
		public bool validationInProgress { get; set; }

		protected override void OnEnable()
		{
			base.OnEnable();
			LocustManager.register(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			LocustManager.unregister(this);
		}

		public void onLocustOver(Locust _locust)
		{
			locust = _locust;
		}

		public void onLocustReach(Locust _locust)
		{
			locust = _locust;
			if (feedbackPlayer)
				feedbackPlayer.play(bank.active);
			LocustManager.sendLightsManagerEvent(new LocustSymbolPointStateEvent { sender = this, state = LocustSymbolPointStateEvent.State.Active });
		}

		public void onLocustLeave(Locust _locust)
		{
			if (locust != _locust)
				return;
			locust = null;
			if (feedbackPlayer)
				feedbackPlayer.stop(bank.active, false);
			LocustManager.sendLightsManagerEvent(new LocustSymbolPointStateEvent { sender = this, state = LocustSymbolPointStateEvent.State.Inactive });
		}

		void IEventListener<YapStim>.onEvent(YapStim _stim)
		{
			if (_stim.state != StimEventState.Enter || validationInProgress || locust)
				return;
			if (feedbackPlayer)
				feedbackPlayer.play(bank.yapReaction);
			LocustManager.sendLocustEvent(new LocustSymbolPointEvent { sender = this, state = LocustSymbolPointEvent.State.AttractLocustInFlock });
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			if (_event.state == TriggerData.State.Exit && !locust)
				LocustManager.sendLocustEvent(new LocustSymbolPointEvent { sender = this, state = LocustSymbolPointEvent.State.CancelAttractLocustInFlock });
		}
	}
}
