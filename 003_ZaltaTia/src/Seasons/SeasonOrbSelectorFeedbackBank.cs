/*
 * Abstract feedback bank with a trailRing controller and per-season idle and trail controllers.
 * Its idle and trail methods map a Season value to the matching field.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SeasonOrbSelectorFeedbackBank : BaseFeedbackBank
    {

        public FeedbackController trailRing;
        public FeedbackController idleAutumn;
        public FeedbackController idleSpring;
        public FeedbackController idleSummer;
        public FeedbackController idleWinter;

        public FeedbackController trailAutumn;
        public FeedbackController trailSpring;
        public FeedbackController trailSummer;
        public FeedbackController trailWinter;

        /// <summary>
        /// Autumn, Spring and Summer map to their own fields; every other Season value, Winter
        /// included, falls to the default and returns idleWinter.
        /// </summary>
        public FeedbackController idle(Season _season) {
            switch (_season) {
                case Season.Autumn: return this.idleAutumn;
                case Season.Spring: return this.idleSpring;
                case Season.Summer: return this.idleSummer;
                default: return this.idleWinter;
            }
        }

        /// <summary>
        /// Uses the same mapping as idle: anything other than Autumn, Spring or Summer returns
        /// trailWinter.
        /// </summary>
        public FeedbackController trail(Season _season) {
            switch (_season) {
                case Season.Autumn: return this.trailAutumn;
                case Season.Spring: return this.trailSpring;
                case Season.Summer: return this.trailSummer;
                default: return this.trailWinter;
            }
        }

    }
}
