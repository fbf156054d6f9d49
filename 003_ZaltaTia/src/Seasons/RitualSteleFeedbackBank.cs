/*
 * Abstract feedback bank with a single FeedbackController field, activated.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class RitualSteleFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController activated;
    }
}
