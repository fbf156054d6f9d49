/*
 * Abstract feedback bank with move, enterAltar and moveIdle controllers, plus moveFake and
 * moveIdleFake counterparts.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class RuneFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController move;
        public FeedbackController enterAltar;
        public FeedbackController moveIdle;
        public FeedbackController moveIdleFake;
        public FeedbackController moveFake;
    }
}
