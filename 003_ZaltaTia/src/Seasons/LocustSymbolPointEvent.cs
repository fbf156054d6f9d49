//@generated

namespace ZaltaTia.Seasons
{
    public class LocustSymbolPointEvent : EventData
    {
        public enum State
        {
            AttractLocustInFlock, CancelAttractLocustInFlock
        }
        public State state;
    } // public class LocustSymbolPointEvent
} // ZaltaTia.Seasons
