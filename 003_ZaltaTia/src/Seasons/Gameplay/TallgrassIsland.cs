/*
 * Holds movement, smoothing and camera threshold settings for a ribbon attach point, and on Start
 * resets the attach point's distance cursor to 0.
 */
using UnityEngine;
using Swing.Geometry;

namespace ZaltaTia.Seasons.Gameplay
{
    public abstract class TallgrassIsland : BaseMonoBehaviour
    {
        public RibbonAttachPoint attachPoint;
        public float minSpeed = 0.0f;
        public float maxSpeed = 1.0f;
        public float cameraSpeedThreshold = 8.0f;
        public float speedSmooth = 5.0f;
        public float minAbsDistToMove = 5.0f;
        
        protected override void Start()
        {
            base.Start();

            attachPoint.distanceCursor = 0.0f;
        }
    }
}
