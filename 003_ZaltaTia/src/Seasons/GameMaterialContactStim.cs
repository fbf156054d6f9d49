/*
 * A stim event that carries a game material container reference.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public class GameMaterialContactStim : StimEvent {
        public GameMaterialContainer gameMaterialContainer;
    }
}
