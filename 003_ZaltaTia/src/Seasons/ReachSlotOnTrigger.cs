/*
 * Answers each trigger event by sending a ReachSlotRequestEvent, with this component as sender, to
 * the activator. ReachSlotEvent is declared here as a separate type.
 */
using UnityEngine;
using Swing;
using FarseerPhysics;
using FarseerPhysics.Dynamics;

namespace ZaltaTia.Seasons {
    public class ReachSlotEvent : EventData {}

    public class ReachSlotRequestEvent : EventData {}

    public abstract class ReachSlotOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData> {
        void IEventListener<TriggerData>.onEvent(TriggerData _data) {
            var ev = new ReachSlotRequestEvent();
            ev.sender = this;
            _data.activator.sendEvent(ev);
        }
    }
}
