/*
 * Abstract feedback bank with grabHint, chargeGrab and grab FeedbackController fields.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class PuddleFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController grabHint;
        public FeedbackController chargeGrab;
        public FeedbackController grab;
    }
}
