/*
 * Abstract feedback bank with directional spreadLeft and spreadRight controllers plus grow and
 * burst controllers.
 */
using Swing;
using UnityEngine;


namespace ZaltaTia.Seasons
{
    public abstract class LittleFlowerFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController spreadLeft;
        public FeedbackController spreadRight;

        public FeedbackController grow;
        public FeedbackController burst;

    }
}
