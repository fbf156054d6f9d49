/*
 * Abstract feedback bank with six FeedbackController fields: tipBreak, flow, froze, unfroze,
 * increaseSize and decreaseSize.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    public abstract class GeyserFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController tipBreak;
        public FeedbackController flow;
        public FeedbackController froze;
        public FeedbackController unfroze;
        public FeedbackController increaseSize;
        public FeedbackController decreaseSize;

    } //class
}//namespace
