namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Makes a locust turning around a ring play its note. Carries no data.
    /// </summary>
    public class LocustRingPlayNoteEvent : EventData
    {
    }
}
