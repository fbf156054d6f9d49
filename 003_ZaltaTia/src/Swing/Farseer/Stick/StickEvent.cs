using ZaltaTia.Seasons;

namespace Swing.Farseer.Stick
{
    /// <summary>
    /// Sent to a fixture's owner when a sticking body enters or leaves it.
    /// </summary>
    public class StickEvent : EventData
    {
        public enum State
        {
            Enter,
            Exit,
            BeginStick = Enter
        }

        public State state;
    }

    public interface IStickEventListener
    {
        void onEvent(StickEvent _event);
    }
}
