/*
 * Turns each trigger event into a ChangeActivationEvent carrying the configured mode and passes it
 * to the linked targets.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public class ChangeActivationEvent : EventData {
        public ChangeActivationMode mode;
    }

    public abstract class ChangeActivationOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData> {
        public ChangeActivationMode mode;
        public LinkEventSender linkEventSender;

        void IEventListener<TriggerData>.onEvent(TriggerData _event) {
            var ev = new ChangeActivationEvent();
            // The original trigger's sender is kept rather than this component.
            ev.sender = _event.sender;
            ev.mode = mode;
            linkEventSender.sendEvent(ev, _event.activator);
        }
    }
}
