/*
 * Answers each trigger event by sending a DestroyEvent, with this component as sender, to the
 * activator that caused it.
 */
using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons {
    public class DestroyEvent : EventData {}

    public abstract class DestroyOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData> {
        void IEventListener<TriggerData>.onEvent(TriggerData _data) {
            _data.activator.sendEvent(new DestroyEvent { sender = this });
        }
    }
}
