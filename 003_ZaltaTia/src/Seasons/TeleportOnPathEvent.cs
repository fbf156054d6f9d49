namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Moves a creature following a path to the given distance along it.
    /// </summary>
    public class TeleportOnPathEvent : EventData
    {
        public float distance;
    }
}
