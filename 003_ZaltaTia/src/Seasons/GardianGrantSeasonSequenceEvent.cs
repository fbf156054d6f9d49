namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Starts the player's guardian grant season sequence. Carries no data.
    /// </summary>
    public class GardianGrantSeasonSequenceEvent : EventData
    {
    }
}
