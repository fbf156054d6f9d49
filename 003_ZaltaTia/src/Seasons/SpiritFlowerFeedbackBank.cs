/*
 * Abstract feedback bank with closed, retract and expand controllers, plus retractLoop and
 * expandLoop variants.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SpiritFlowerFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController closed;
        public FeedbackController retract;
        public FeedbackController expand;
        public FeedbackController retractLoop;
        public FeedbackController expandLoop;
    }
}
