/*
 * Makes a contact stim per call, each holding this component's current game material container.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public abstract class GameMaterialContactStimFactory : BaseMonoBehaviour, IStimFactory {
        public GameMaterialContainer gameMaterialContainer;

        StimEvent IStimFactory.createStim() {
            return new GameMaterialContactStim {
                gameMaterialContainer = gameMaterialContainer,
            };
        }
    }
}
