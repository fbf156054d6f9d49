/*
 * Paired plant that teleports an entering listener to its partner's position. The two plants share
 * a target so they do not bounce it back and forth. RevealEvent turns the trigger on or off.
 */
using Swing;
using Swing.Geometry;
using ZaltaTia;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class TeleportPlant : BaseMonoBehaviour,
		IEventListener<TriggerData>,
		IEventListener<RevealEvent>
	{
		public TeleportPlant other;
		public bool allowMoveCameraAlongDepth = false;
		public Trigger trigger;

		/// <summary>
		/// Starts revealed, so the trigger is enabled in Awake until a RevealEvent hides it.
		/// </summary>
		private bool revealed = true;

		protected override void Awake()
		{
			base.Awake();
			this.applyRevealed();
		}

		private void applyRevealed()
		{
			this.trigger.enabled = revealed;
		}

		void IEventListener<RevealEvent>.onEvent(RevealEvent _data)
		{
			bool lastRevealed = this.revealed;
			this.revealed = _data.state == RevealEvent.State.Show;
			if(lastRevealed == this.revealed)
				return;
			this.applyRevealed();
		}

		/// <summary>
		/// Set on this plant and its partner at the same moment. While either is set, entering
		/// either plant does not teleport.
		/// </summary>
		IEventListener<TeleportEvent> target;
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			var eventListener = _data.activator.GetComponent<IEventListener<TeleportEvent>>();
			if(eventListener == null)
				return;

			switch(_data.state)
			{
			case TriggerData.State.Enter:
				if (this.target != null || this.other.target != null)
					break;
				target = eventListener;
				this.other.target = target;

				var teleportEvent = new TeleportEvent();
				teleportEvent.sender = this;
				teleportEvent.time = 0.1f;
				teleportEvent.from = this.transform.position;
				teleportEvent.to = this.other.transform.position;
				target.onEvent(teleportEvent);
				// Only the sending plant's target is cleared; the partner keeps it until the
				// teleported object leaves the partner's trigger, which stops an immediate
				// teleport back.
				this.target = null;
				break;

			case TriggerData.State.Exit:
				// Only the exit of the stored listener clears the target; other objects leaving do
				// not.
				if (this.target == eventListener)
					this.target = null;
				break;
			}
		}
	}
}
