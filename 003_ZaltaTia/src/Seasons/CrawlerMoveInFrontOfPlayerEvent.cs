namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Makes an idle crawler move in front of the player. Carries no data.
    /// </summary>
    public class CrawlerMoveInFrontOfPlayerEvent : EventData
    {
    }
}
