/*
 * When a trigger reports an enter, this component builds a DetachEvent with itself as sender. It
 * sends the event through eventSender from this game object to the trigger's activator. Every
 * other trigger state is ignored.
 */
using UnityEngine;
using ZaltaTia.Seasons;



namespace ZaltaTia {

	public abstract class DetachOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData> {

		public EventSender eventSender;



		void IEventListener<TriggerData>.onEvent(TriggerData _event) {

			if(_event.state != TriggerData.State.Enter) {

				return;

			}



			var ev = new DetachEvent();

			ev.sender = this;



			eventSender.sendEvent(ev, gameObject, _event.activator);

		}

	}

}
