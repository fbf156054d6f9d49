namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Starts or stops a crawler teasing the player. With basedOnVisibility the crawler waits to
    /// be visible before it moves.
    /// </summary>
    public class CrawlerTeasePlayerEvent : EventData
    {
        public enum State
        {
            StartLeft,
            StartRight,
            Stop
        }

        public State state;
        public bool basedOnVisibility;
    }
}
