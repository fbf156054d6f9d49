/*
 * Defines an empty stim type and a factory that returns a new instance on every createStim call.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public class CrystalLightShaftStim : StimEvent {

    }

    public abstract class CrystalLightShaftStimFactory : BaseMonoBehaviour, IStimFactory {
        StimEvent IStimFactory.createStim() {
            return new CrystalLightShaftStim();
        }
    }
}
