/*
 * Base event data carrying a StimEventState for stimulus events.
 */
namespace ZaltaTia.Seasons {
    public abstract class StimEvent : EventData {
        public StimEventState state;
        protected StimEvent() : base() { }
    }
}
