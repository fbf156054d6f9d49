namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Makes the crawler consume itself, from any state. Carries no data.
    /// </summary>
    public class CrawlerConsumeEvent : EventData
    {
    }
}
