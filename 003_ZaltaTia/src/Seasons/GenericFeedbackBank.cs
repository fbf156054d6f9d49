/*
 * Abstract feedback bank with one FeedbackController field, highlightInteraction.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class GenericFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController highlightInteraction;
    }
}
