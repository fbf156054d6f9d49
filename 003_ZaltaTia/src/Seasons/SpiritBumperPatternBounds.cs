/*
 * Empty component whose positions a bumper pattern collects to measure its bounds.
 */
namespace ZaltaTia.Seasons
{
    public abstract class SpiritBumperPatternBounds : BaseMonoBehaviour
    {

    }
}
