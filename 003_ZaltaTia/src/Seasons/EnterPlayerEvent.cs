namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sent to the spirit once it entered the player. Carries no data.
    /// </summary>
    public class EnterPlayerEvent : EventData
    {
    }
}
