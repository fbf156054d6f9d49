namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sent to a breakable once it accepted a BreakQuery: it breaks now.
    /// </summary>
    public class BreakEvent : EventData
    {
    }
}
