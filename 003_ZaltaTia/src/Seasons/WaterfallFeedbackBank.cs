/*
 * Abstract feedback bank with flowSpline, flowFloorPos, froze and unfroze FeedbackController
 * fields.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WaterfallFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController flowSpline;
        public FeedbackController flowFloorPos;
        public FeedbackController froze;
        public FeedbackController unfroze;
    }
}
