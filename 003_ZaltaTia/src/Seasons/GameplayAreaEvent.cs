/*
 * Declares an event carrying a gameplay area event type, and a component that, when its trigger
 * fires, builds one with the trigger's sender and sends it through its link sender to the
 * activator.
 */
namespace ZaltaTia.Seasons
{
	public class GameplayAreaEvent : EventData 
	{
		public enum EventType
		{
			IntroGoToSpiritFromGlade,
			HubStartRealRitual,
		}
		public EventType eventType;
	}

	///<summary>Send "gameplay area events" on Activator trigger.</summary>
	abstract public class GameplayAreaEventOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public LinkEventSender linkEventSender;
		public GameplayAreaEvent.EventType eventType;
		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			GameplayAreaEvent areaEvent = new GameplayAreaEvent();
			areaEvent.eventType = eventType;
			areaEvent.sender = _event.sender;
			linkEventSender.sendEvent<GameplayAreaEvent>(areaEvent, _event.activator);
		}
	}
}
