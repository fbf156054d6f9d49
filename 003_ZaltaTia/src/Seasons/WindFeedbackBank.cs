/*
 * Abstract feedback bank with idleActive and idleInactive FeedbackController fields.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WindFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController idleActive;
        public FeedbackController idleInactive;

    }
}
