/*
 * Replays a set of particle systems, plus an optional feedback from a bank, after random delays
 * drawn from a range, for a set number of loops or endlessly.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    public abstract class FeedbackRandomDelay : BaseMonoBehaviour
    {
        public FloatRange       randomDelay = new FloatRange(5,10);
        [Tooltip("Set to -1 for inifinite loops")]
        public int              loops = -1;
        public ParticleSystem[] particles;
        public FeedbackPlayer   feedbackPlayer;


        [Interface(typeof(IRandomDelayFeedbackBank),ObjectRefType.Both)]
        public BaseFeedbackBank m_feedbackBank;
        /// <summary>
        /// Cast of the serialized bank; null when no bank is set.
        /// </summary>
        IRandomDelayFeedbackBank feedbackBank { get { return (IRandomDelayFeedbackBank)m_feedbackBank; } }

        float                   timeLeft;
        int                     curLoop;

        protected override void Start()
        {
            timeLeft = randomDelay.random;

            curLoop = loops;

            // Without particles the component disables itself, so the bank feedback never plays
            // either.
            if (particles == null || particles.Length == 0)
            {
                enabled = false;
            }
        }

        protected override void Update()
        {
            timeLeft -= Time.deltaTime;

            if (timeLeft > 0)
                return;
           
            // Each firing draws a fresh wait, so intervals vary within the range.
            timeLeft = randomDelay.random;

            foreach (var p in particles)
            {
                p.Play();
            }

            if(feedbackBank != null)
                feedbackPlayer.play(feedbackBank.randomDelayFeedback);

            curLoop--;

            // With loops 3 the count goes 2, 1, 0 and stops after the third firing; with -1 it
            // goes -2, -3 and never reaches zero.
            if (curLoop == 0)
                enabled = false;
        }
    }
}
