/*
 * Declares four abstract BaseFeedbackBank subclasses that hold only FeedbackController fields. The
 * main bank has eight controllers, covering links, a reaction, a trail, a reach circle, flying
 * idle, and entering and leaving a symbol stone. The other three banks serve symbols, symbol
 * points and a moving platform.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class LocustFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController locustLinkenable;
        public FeedbackController locustLink;
        public FeedbackController react;
        public FeedbackController locustTrail;
        public FeedbackController reachCircle;
        public FeedbackController flyIdle;
        public FeedbackController enterSymbolStone;
        public FeedbackController exitSymboleStone;
    }

    public abstract class LocustSymbolFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController startValidateSymbol;
        public FeedbackController validateSymbol;

    }


    public abstract class LocustSymbolPointFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController yapReaction;
        public FeedbackController active;

    }


    public abstract class LocustMovingPlatformFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController moveTrail;

    }

}
