/*
 * Abstract feedback bank with two FeedbackController fields, slideUp and slideDown.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SlidingRocksFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController slideUp;
        public FeedbackController slideDown;
    }
}
