/*
 * Abstract feedback bank with yap, dash and domeRepulse controllers, a generic trail, a trail for
 * the playable spirit, and per-season trail and yapTuto sets. The yapTuto fields run autumn,
 * winter, spring, summer, unlike the trails' autumn, spring, summer, winter.
 */
using Swing;
using InControl;
using UnityEngine;


namespace ZaltaTia.Seasons
{
    public abstract class SpiritFeedbackBank : BaseFeedbackBank
    {
        public FeedbackController yap;
        public FeedbackController dash;

        public FeedbackController trail;

        [Tooltip("The trail attached to playable spirit")]
        public FeedbackController trailPlayable;
        public FeedbackController trailAutumn;
        public FeedbackController trailSpring;
        public FeedbackController trailSummer;
        public FeedbackController trailWinter;

        public FeedbackController yapTutoAutumn;
        public FeedbackController yapTutoWinter;
        public FeedbackController yapTutoSpring;
        public FeedbackController yapTutoSummer;

        public FeedbackController domeRepulse;

    }
}
