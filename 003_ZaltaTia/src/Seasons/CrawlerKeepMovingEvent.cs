namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Keeps a crawler moving in front of the player. Carries no data.
    /// </summary>
    public class CrawlerKeepMovingEvent : EventData
    {
    }
}
