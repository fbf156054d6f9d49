/*
 * Abstract feedback bank with fromAutumn, fromSpring, fromSummer and fromWinter controllers, plus
 * one named season.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class TransitionFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController fromAutumn;
        public FeedbackController fromSpring;
        public FeedbackController fromSummer;
        public FeedbackController fromWinter;
        public FeedbackController season;
    }
}
