/*
 * Holds a shake power, shake amplitude and zoom offset as public camera values, with no behaviour
 * of its own.
 */
using UnityEngine;
using Swing;
using ZaltaTia;

namespace Flux.Swing
{
    public class FluxCameraAnimationHelper : BaseMonoBehaviour
    {
        public float animatedShakePower;
        public Vector2 animatedShakeAmplitude;
        public float animatedZoomOffset;
    }
}
