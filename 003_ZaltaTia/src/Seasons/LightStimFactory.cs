/*
 * Stim factory that returns a new, empty LightStim on every call.
 */
namespace ZaltaTia.Seasons
{
    public abstract class LightStimFactory : BaseMonoBehaviour, IStimFactory
    {
        StimEvent IStimFactory.createStim()
        {
            return
                new LightStim
                    ();
        }
    }
}
