namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sent by a compost to a crawler that reaches it. The crawler seeds it if it has the power
    /// matching the compost type.
    /// </summary>
    public class CompostEvent : EventData
    {
        public Compost.Type type;
    }
}
