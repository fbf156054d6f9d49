/*
 * Abstract feedback bank with a single FeedbackController field, dreamDone.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class DreamNestHubIndicatorFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController dreamDone;
    }
}
