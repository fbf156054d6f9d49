/*
 * Turns a trigger event into a HubGameplayAreaEvent of the configured type and sends it to the hub
 * area's game object, passing on the trigger's sender and activator.
 */
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class HubGameplayAreaEventOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public HubGameplayAreaEvent.Type type;
		public HubGameplayArea area;

		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			HubGameplayAreaEvent e = new HubGameplayAreaEvent
			{
				sender = _event.sender,
				type = this.type,
			};
			this.area.gameObject.sendEvent(e, this.gameObject, _event.activator);
		}
	}
}
