/*
 * Event with a show or hide state; Invisible shares Hide's value, so the two compare equal.
 */
namespace ZaltaTia.Seasons
{
    public class RevealEvent : EventData
    {
        public enum State
        {
            Show,
            Hide,
            Invisible = Hide
        }

        public State state;
    }
}
