/*
 * Abstract feedback bank with active and bump FeedbackController fields.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SpiritBumperFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController active;
        public FeedbackController bump;
    }
}
