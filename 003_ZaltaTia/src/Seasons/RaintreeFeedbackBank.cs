/*
 * Abstract feedback bank laid out as a grid of twenty FeedbackController fields: four states
 * (leak, leakStopped, idleFull and idleEmpty), each with five positions. Every group lists the
 * positions in the same order, Left, CenterLeft, Center, CenterRight, Right, so a position used in
 * one state has a matching field in each of the others.
 */
using Swing;
using InControl;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class RaintreeFeedbackBank : BaseFeedbackBank
    {

        public FeedbackController leakLeft;
        public FeedbackController leakCenterLeft;
        public FeedbackController leakCenter;
        public FeedbackController leakCenterRight;
        public FeedbackController leakRight;

        public FeedbackController leakStoppedLeft;
        public FeedbackController leakStoppedCenterLeft;
        public FeedbackController leakStoppedCenter;
        public FeedbackController leakStoppedCenterRight;
        public FeedbackController leakStoppedRight;

        public FeedbackController idleFullLeft;
        public FeedbackController idleFullCenterLeft;
        public FeedbackController idleFullCenter;
        public FeedbackController idleFullCenterRight;
        public FeedbackController idleFullRight;

        public FeedbackController idleEmptyLeft;
        public FeedbackController idleEmptyCenterLeft;
        public FeedbackController idleEmptyCenter;
        public FeedbackController idleEmptyCenterRight;
        public FeedbackController idleEmptyRight;

    }
}
