/*
 * On any trigger, sends a LocustRingMoveEvent with the configured state and the current ring,
 * which may be null, from this object to the activator.
 */
namespace ZaltaTia.Seasons
{
	public abstract class LocustRingMoveEventOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public LocustRingMoveEvent.State state;
		public EventSender eventSender;

		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			var _evt = new LocustRingMoveEvent
			{
				sender = _event.sender,
				state = state,
				ring = LocustManager.locustRing
			};

			eventSender.sendEvent(_evt, this.gameObject, _event.activator);
		}

	}
}
