/*
 * Abstract feedback bank with release and travelInside controllers; release carries an inspector
 * tooltip.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class TravelStoneFeedbackBank : BaseFeedbackBank
    {
        [Tooltip("A travel a ribbon is released the stone.")]
        public FeedbackController release;

        public FeedbackController travelInside;

    }
}
