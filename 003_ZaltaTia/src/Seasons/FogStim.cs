/*
 * Defines an empty fog stim type and a factory that makes one per call.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public class FogStim : StimEvent {

    }

    public abstract class FogStimFactory : BaseMonoBehaviour, IStimFactory {
        StimEvent IStimFactory.createStim() {
            return new FogStim();
        }
    }
}
