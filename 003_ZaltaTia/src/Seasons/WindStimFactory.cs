/*
 * Stim factory that wraps its assigned Wind in a new WindStim on each call.
 */
using UnityEngine.Serialization;

namespace ZaltaTia.Seasons
{
    public abstract class WindStimFactory : BaseMonoBehaviour, IStimFactory
    {
        /// <summary>
        /// FormerlySerializedAs lets Unity load data saved under the name attractor into wind.
        /// </summary>
        [FormerlySerializedAs("attractor")] public Wind wind;

        StimEvent IStimFactory.createStim()
        {
            return new WindStim
            {
                wind = wind
            };
        }
    }
}
