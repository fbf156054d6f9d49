namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Cancels the attraction of a flock locust toward a symbol point. Carries no data.
    /// </summary>
    public class CancelAttachEvent : EventData
    {
    }
}
