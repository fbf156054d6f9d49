/*
 * Abstract feedback bank with a fleeing controller and three five-field families, trail, impact
 * and yap. Each family has a generic controller followed by one per season, in the order autumn,
 * spring, summer, winter. Unlike SeasonOrbSelectorFeedbackBank, this bank has no Season lookup, so
 * callers read the fields directly.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class GpeActivatorFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController fleeing;
        public FeedbackController trail;
        public FeedbackController trailAutumn;
        public FeedbackController trailSpring;
        public FeedbackController trailSummer;
        public FeedbackController trailWinter;
        public FeedbackController impact;
        public FeedbackController impactAutumn;
        public FeedbackController impactSpring;
        public FeedbackController impactSummer;
        public FeedbackController impactWinter;
        public FeedbackController yap;
        public FeedbackController yapAutumn;
        public FeedbackController yapSpring;
        public FeedbackController yapSummer;
        public FeedbackController yapWinter;

    }
}
