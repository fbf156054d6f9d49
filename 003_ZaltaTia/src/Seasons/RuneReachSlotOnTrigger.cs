/*
 * When an object begins touching this trigger, it is sent a `RuneReachSlotEvent` carrying the
 * configured altar and flags. A `Rune` receiving it flies to its slot on that altar.
 */
using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public class RuneReachSlotEvent : EventData
	{
		public Altar altar;
		public bool waitVisibleOnScreen;
		public bool cutsceneDriven;
	}

	public abstract class RuneReachSlotOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			if (_event.state != TriggerData.State.BeginTouch)
				return;

			var e = new RuneReachSlotEvent();
			e.altar = altar;
			e.waitVisibleOnScreen = waitVisibleOnScreen;
			e.cutsceneDriven = cutsceneDriven;
			e.sender = this;
			_event.activator.sendEvent(e);
		}

		public Altar altar;
		public bool waitVisibleOnScreen = true;
		public bool cutsceneDriven = false;
	}
}
