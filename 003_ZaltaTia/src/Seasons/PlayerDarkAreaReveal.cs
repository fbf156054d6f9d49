using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The light the fox carries in dark areas: the darker the area, the stronger it shows.
    /// </summary>
    public abstract class PlayerDarkAreaReveal : BaseMonoBehaviour
    {
        public SpriteRenderer revealSprite;
        public float maxAlpha = 1;

        public void onDarknessFactorChanged(float _factor)
        {
            if (!revealSprite)
                return;
            Color color = revealSprite.color;
            color.a = Mathf.Clamp01(_factor) * maxAlpha;
            revealSprite.color = color;
        }
    }
}
