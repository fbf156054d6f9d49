/*
 * Empty event type that DetachOnTrigger creates and sends; it adds nothing to EventData.
 */
using ZaltaTia.Seasons;
namespace ZaltaTia {

	public class DetachEvent : EventData {

	}

}
