/*
 * Keeps the sprite's alpha at the value it had on Awake times alphaMultiplier, so repeated sets
 * never compound.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Shadow under a character. alphaMultiplier scales the sprite's own alpha, so the shadow fades
    /// with its character.
    /// </summary>
    public abstract class CharacterShadow : BaseMonoBehaviour
    {
        public SpriteRenderer spriteRenderer;

        private float baseAlpha = 1;
        private float m_alphaMultiplier = 1;

        public float alphaMultiplier
        {
            get { return m_alphaMultiplier; }
            set
            {
                m_alphaMultiplier = value;
                applyAlpha();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Example: a sprite with alpha 0.8 shows 0.4 at multiplier 0.5, and setting the
            // multiplier back to 1 restores 0.8.
            if (spriteRenderer)
                baseAlpha = spriteRenderer.color.a;
            applyAlpha();
        }

        private void applyAlpha()
        {
            if (!spriteRenderer)
                return;
            Color color = spriteRenderer.color;
            color.a = baseAlpha * m_alphaMultiplier;
            spriteRenderer.color = color;
        }
    }
}
