/*
 * Passes a removal along a liana chain: each link accepts one event from the object its link
 * records as predecessor, then sends its own propagation event from this object.
 */
using ZaltaTia;
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons {
public abstract class BearLianaLink : BaseMonoBehaviour, IEventListener<PropagationEvent> {
	protected override void Start() {
		base.dummy_Start();
		link.start(this);
	}

	[Flatten(false)]
	public PropagationLink link;

	private bool consumed;
	void IEventListener<PropagationEvent>.onEvent(PropagationEvent _data) {
		// The link sees every event, even after consumption or with null data.
		link.onEvent(_data);

		if(consumed) {
			return;
		}

		if(_data == null) {
			return;
		}

		//discard own events
		if(_data.sender.gameObject == this.gameObject) {
			return;
		}

		if(this.link.previousInSequence != _data.sender.gameObject) {
			Debug.Log("Discard not my link event " + name, this.gameObject);
			return;
		}


		this.consumed = true;

		this.gameObject.sendEvent(new PropagationEvent() { sender = this }, false, false);
	}
}
}
