/*
 * Gives one rectangular zone's contribution, from 0 to 1, to a cave light mask for a 2D position.
 * Full mode returns 1 anywhere inside the rect. LinearRightToLeft maps the position's x against
 * the rect's two world x-extents and subtracts the result from 1. Outside the rect, both modes
 * return 0.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons.Gameplay
{
    public abstract class CaveLightMaskZone : BaseMonoBehaviour
    {
        public enum AppearMode
        {
            LinearRightToLeft,
            Full
        }

        public AppearMode appearMode;

        //--------------------------------------------------------------------------------------------------------------
        [Header("internal")]
        #region internal
        //--------------------------------------------------------------------------------------------------------------
        [SerializeField]
        RectTransform rectTransform;

        //--------------------------------------------------------------------------------------------------------------
        #endregion internal
        //--------------------------------------------------------------------------------------------------------------

        public float computeAppearFactor(Vector2 _position)
        {
            switch(appearMode)
            {
                case AppearMode.Full:
                    // When a Vector3 is passed in, its z is dropped by the conversion to Vector2,
                    // so only x and y decide containment.
                    if (rectTransform.contains(_position))
                    {
                        return 1;
                    }
                    break;
                case AppearMode.LinearRightToLeft:
                    if (rectTransform.contains(_position))
                    {
                        //Careful about pivot and stuff
                        Vector2 upperLeft = rectTransform.worldOffsetMin();
                        Vector2 downRight = rectTransform.worldOffsetMax();

                        // The remapped x is subtracted from 1, so the value runs the opposite way
                        // to the homothetic transform's output.
                        float appearFact = (1 - Math2d.homotheticTransform(upperLeft.x, downRight.x, 0f, 1f, _position.x));
                        return appearFact;
                    }
                    break;
            }

            // Positions outside the rect fall through both cases to 0.
            return 0;
        }

        /// <summary>
        /// Has no setter and returns a constant 0 whatever the mode or rect.
        /// </summary>
        public float attenuation
        {
            get
            {
                return 0;
            }
        }
    }
}
