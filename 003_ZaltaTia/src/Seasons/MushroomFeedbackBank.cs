/*
 * Abstract feedback bank with four FeedbackController fields: open, close, grow and
 * appearInCompost.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    public abstract class MushroomFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController open;
        public FeedbackController close;
        public FeedbackController grow;
        public FeedbackController appearInCompost;

    }
}
