/*
 * Abstract feedback bank with three FeedbackController fields, release, absorbJellyfish and
 * jellyfishInside, each described by its inspector tooltip.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class JellyfishStoneFeedbackBank : BaseFeedbackBank
    {
        [Tooltip("A travel a jellyfish is released the stone.")]
        public FeedbackController release;

        [Tooltip("A jellyfish is absorbed by the stone.")]
        public FeedbackController absorbJellyfish;

        [Tooltip("A jellyfish is inside the stone")]
        public FeedbackController jellyfishInside;
    }
}
