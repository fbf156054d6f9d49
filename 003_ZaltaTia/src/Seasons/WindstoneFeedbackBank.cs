/*
 * Abstract feedback bank with six controllers: dissociateStone, symbolValidDone, two hub
 * entrances, exitNightmareHub and pendingActivation.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WindstoneFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController dissociateStone;
        public FeedbackController symbolValidDone;
        public FeedbackController entranceNightmareHub;
        public FeedbackController entranceRealWorldHub;
        public FeedbackController exitNightmareHub;
        public FeedbackController pendingActivation;
    }
}
