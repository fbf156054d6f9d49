/*
 * Abstract feedback bank with a single FeedbackController field, bubble.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class MudFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController bubble;

    }
}
