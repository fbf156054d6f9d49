/*
 * Two abstract feedback banks: one with land, grow, born and flyingTrail controllers, and
 * PineLandingHoleFeedbackBank with a single active controller.
 */
using Swing;
using InControl;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class PineFeedbackBank : BaseFeedbackBank
    {

        public FeedbackController land;
        public FeedbackController grow;
        public FeedbackController born;
        public FeedbackController flyingTrail;

    }

    public abstract class PineLandingHoleFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController active;
    }

}
