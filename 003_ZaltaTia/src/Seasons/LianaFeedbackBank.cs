/*
 * Abstract feedback bank with four FeedbackController fields: retract, inflateForward,
 * inflateBackward and lightPropagation.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class LianaFeedbackBank : BaseFeedbackBank
    {

        public FeedbackController retract;
        public FeedbackController inflateForward;
        public FeedbackController inflateBackward;
        public FeedbackController lightPropagation;
    }
}
