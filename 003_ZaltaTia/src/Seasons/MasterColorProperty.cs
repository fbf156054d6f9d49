/*
 * Applies one tinted color to every renderer under this object through a shared
 * SwingMaterialPropertyBlock. The renderers and block are gathered once, on the first enable. The
 * color is reapplied on enable, after animation updates, on cutscene animation, and whenever
 * ANIM_color is set.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class MasterColorProperty : BaseMonoBehaviour
    {
        private Renderer[] rendererArray;
        private SwingMaterialPropertyBlock propertyBlock;

        [Tooltip("the color to apply to all the renderer")]
        public Color color = Color.white;

        [Tooltip("the power factor applied to the color to make the color glow")]
        public float factor = 1;

        private void buildPropertyBlock()
        {
            // Runs only once: later enables reuse the renderers found the first time, so children
            // added afterwards are not picked up.
            if (propertyBlock != null) return;

            rendererArray = gameObject.GetComponentsInChildren<Renderer>(true);
            propertyBlock = new SwingMaterialPropertyBlock(rendererArray[0]);
        }

        private void applyPropertyBlock()
        {
            fillPropertyBlock();

            for (int i = 0; i < rendererArray.Length; i++)
            {
                Renderer renderer = rendererArray[i];
                if (renderer)
                    renderer.SetPropertyBlock(propertyBlock.block);
            }
        }

        private void fillPropertyBlock()
        {
            // Without Manager.seasons the block keeps its previous values, and applyPropertyBlock
            // still pushes it to the renderers.
            if (!Manager.seasons) return;

            // The factor scales red, green and blue but not alpha, since new Color(r, g, b) has
            // alpha 1. For example, color (0.5, 0.2, 1, 0.8) with factor 2 gives (1, 0.4, 2, 0.8).
            propertyBlock.SetColor(ShaderID._Color, color * new Color(factor, factor, factor));
        }

        //=============================================================
        protected override void OnEnable()
        {
            base.dummy_OnEnable();
            buildPropertyBlock();
            applyPropertyBlock();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            base.dummy_OnDidApplyAnimationProperties();
            applyPropertyBlock();
        }

        public void onCutsceneAnimate()
        {
            applyPropertyBlock();
        }

        #region ANIMATIONS

        public Color ANIM_color
        {
            // Setting the color applies it at once, so an animated value shows without waiting for
            // another callback.
            set { color = value; applyPropertyBlock(); }
            get { return color; }
        }
        #endregion
    }
}
