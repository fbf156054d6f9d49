/*
 * Abstract feedback bank with a single FeedbackController field, land.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SnowballFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController land;
    }
}
