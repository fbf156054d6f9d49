//@generated

namespace ZaltaTia.Seasons
{
    public class LocustSymbolPointStateEvent : EventData
    {
        public enum State
        {
            Active, Inactive
        }
        public State state;
    } // public class LocustSymbolPointStateEvent
} // ZaltaTia.Seasons
