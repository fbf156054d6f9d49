/*
 * Abstract feedback bank with six FeedbackController fields: yap, touchFlower, linkToPlayer,
 * trail, idle and activateGpe.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class JellyfishFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController yap;
        public FeedbackController touchFlower;
        public FeedbackController linkToPlayer;
        public FeedbackController trail;
        public FeedbackController idle;
        public FeedbackController activateGpe;
    }
}
