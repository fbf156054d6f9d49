/*
 * Stim event that carries a CrystalBurst reference to whichever object receives it.
 */
namespace ZaltaTia.Seasons
{
    public class CrystalBurstStim : StimEvent
    {
        public CrystalBurst crystalBurst;
    }
}
