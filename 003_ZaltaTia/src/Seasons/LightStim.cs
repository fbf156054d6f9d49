/*
 * Stim event with no fields; only its type tells receivers it apart from other stims.
 */
namespace ZaltaTia.Seasons
{
    public class LightStim : StimEvent
    {
    }
}
