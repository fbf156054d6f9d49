/*
 * Component stim factory: each createStim call wraps the crystalBurst assigned in the inspector in
 * a new CrystalBurstStim, ready for StimUtility to send.
 */
namespace ZaltaTia.Seasons
{
    public abstract class CrystalBurstStimFactory : BaseMonoBehaviour, IStimFactory
    {
        public CrystalBurst crystalBurst;

        StimEvent IStimFactory.createStim()
        {
            return new CrystalBurstStim
            {
                crystalBurst = crystalBurst
            };
        }
    }
}
