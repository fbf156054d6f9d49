/*
 * Forwards the main cave light mask's appear factor to the player's dark-area reveal as its
 * darkness factor each time that factor changes.
 */
using Swing;
using ZaltaTia.Seasons.Gameplay;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class CaveGameplayArea : BaseMonoBehaviour
    {
        [Tooltip("the main light mask that will determine how the fox is self lighting himself depending the appear factor")]
        public CaveLightMask mainLightMask;

        protected override void Start()
        {
            base.dummy_Start();
            // mainLightMask must be assigned before Start, which subscribes to it directly.
            mainLightMask.onAppearFactorChanged += onAppearFactorChanged;
        }

        void onAppearFactorChanged()
        {
            Manager.main.player.darkAreaReveal.onDarknessFactorChanged(mainLightMask.appearFactor);
        }
    }
}
