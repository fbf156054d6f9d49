/*
 * Abstract feedback bank with a single FeedbackController field, waterProjection.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WaterfallGeneratorFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController waterProjection;
    }
}
