/*
 * Abstract feedback bank with appear, idle, inClose and inFar FeedbackController fields.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class TravelRibbonFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController appear;
        public FeedbackController idle;
        public FeedbackController inClose;
        public FeedbackController inFar;
    }
}
