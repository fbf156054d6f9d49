/*
 * Each trigger notification, whether enter or exit, becomes an empty reinit event sent through the
 * linked components with this object as sender.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public class ReinitPlayerVortexEvent : EventData
	{
	}

	public abstract class ReinitPlayerVortexOnTrigger :
		BaseMonoBehaviour,
		IEventListener<TriggerData>
	{
		public LinkComponent links;

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			var data = new ReinitPlayerVortexEvent();
			data.sender = this;
			this.links.sendEvent(data);
		}
	}
}
