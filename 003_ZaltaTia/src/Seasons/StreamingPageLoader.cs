/*
 * Forwards trigger events to its page: Enter asks the page to load, Exit asks it to unload, and
 * any other state throws.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	public abstract class StreamingPageLoader : BaseMonoBehaviour, IEventListener<TriggerData> {
		public StreamingPage page;

		void IEventListener<TriggerData>.onEvent(TriggerData _data) {
			switch(_data.state) {
			case TriggerData.State.Enter:
				page.onTriggerLoad();
				break;
			case TriggerData.State.Exit:
				page.onTriggerUnload();
				break;
			default:
				throw new System.ArgumentOutOfRangeException();
			}
		}
	}
}
