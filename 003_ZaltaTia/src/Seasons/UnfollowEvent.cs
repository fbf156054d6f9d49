namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sends a locust flock following the player back to free slots. Carries no data.
    /// </summary>
    public class UnfollowEvent : EventData
    {
    }
}
