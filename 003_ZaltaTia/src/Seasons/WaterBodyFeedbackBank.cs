/*
 * Abstract feedback bank with iceExplosion and dirtExplosion FeedbackController fields.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WaterBodyFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController iceExplosion;
        public FeedbackController dirtExplosion;
    }
}
