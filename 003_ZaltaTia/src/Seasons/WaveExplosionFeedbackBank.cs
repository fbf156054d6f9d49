/*
 * Abstract feedback bank whose explosion controller also serves as randomDelayFeedback, an
 * explicit interface property reachable only through IRandomDelayFeedbackBank.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WaveExplosionFeedbackBank : BaseFeedbackBank, IRandomDelayFeedbackBank
    {
        public FeedbackController explosion;

        FeedbackController IRandomDelayFeedbackBank.randomDelayFeedback
        {
            get { return this.explosion; }
        }
    }
}
