/*
 * Event naming a ritual stele and whether it was entered or exited.
 */
namespace ZaltaTia.Seasons
{
    public class RitualSteleEvent : EventData
    {
        public enum State
        {
            Enter,
            Exit
        }

        public RitualStele stele;
        public State state;
    }
}
