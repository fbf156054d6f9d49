/*
 * Event with no fields; receivers act on its type alone.
 */
namespace ZaltaTia.Seasons
{
    public class SeedEvent : EventData
    {
    }
}
