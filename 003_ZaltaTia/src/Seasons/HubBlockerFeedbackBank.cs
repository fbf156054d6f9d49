/*
 * Abstract feedback bank with two controllers, retractLoop and expandLoop.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class HubBlockerFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController retractLoop;
        public FeedbackController expandLoop;
    }
}
