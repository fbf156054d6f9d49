/*
 * Abstract bank holding FeedbackTag fields rather than controllers: yap, bushMove and explosion.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class TagFeedbackBank : BaseFeedbackBank
    {
        public FeedbackTag yap;
        public FeedbackTag bushMove;
        public FeedbackTag explosion;
    }
}
