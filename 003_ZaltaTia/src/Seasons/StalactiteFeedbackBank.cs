/*
 * Abstract feedback bank with a single FeedbackController field, touchGround.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class StalactiteFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController touchGround;
    }
}
