/*
 * Stim event carrying a Wind reference.
 */
namespace ZaltaTia.Seasons
{
    public class WindStim : StimEvent
    {
        public Wind wind;
    }
}
