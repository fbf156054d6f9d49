namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Tells a crawler inside a ground spawner to leave it. Carries no data.
    /// </summary>
    public class CrawlerGoOutsideGroundSpawnerEvent : EventData
    {
    }
}
