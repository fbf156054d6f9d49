/*
 * Relays each StickEvent as a trigger event, casting its state to TriggerData.State and passing
 * this object plus the sender's GameObject.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class StickTrigger : BaseMonoBehaviour, IEventListener<StickEvent>
    {
        [Flatten(false)]
        public EventSender sender;

        void IEventListener<StickEvent>.onEvent(StickEvent _event)
        {
            sender.sendTriggerEvent((TriggerData.State)_event.state, this, gameObject, ((Component)_event.sender).gameObject);
        }
    }
}
