/*
 * An event that carries one of four propagation kinds, chosen by its type field.
 */
namespace ZaltaTia.Seasons
{
    public class PropagationEvent : EventData
    {
        public enum Type
        {
            StartPropagate = 0,
            InstantPropagate = 1,
            DiscoverLink = 2,
            RequestPropagate = 3
        }

        public Type type;
    }
}
