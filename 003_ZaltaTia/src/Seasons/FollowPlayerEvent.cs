namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Asks an idle creature to follow the player. A receiver that passes the event on clears
    /// propagateMessage first.
    /// </summary>
    public class FollowPlayerEvent : EventData
    {
        public bool propagateMessage = true;
    }
}
