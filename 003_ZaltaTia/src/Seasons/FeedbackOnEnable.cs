/*
 * Plays a feedback through a feedback player each time the component is enabled, optionally after
 * a delay, and stops it when the component is disabled.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class FeedbackOnEnable : BaseMonoBehaviour
    {
        public FeedbackController   feedback;
        public FeedbackPlayer       feedbackPlayer;

        public bool                 useDelay;
        /// <summary>
        /// Read only when useDelay is true, and used as seconds through Wait.forSeconds.
        /// </summary>
        [DependsOn("useDelay")]
        public float                delay;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (useDelay)
            {
                delayCall(Wait.forSeconds(delay), () =>
                {
                    feedbackPlayer.play(feedback);
                });
            }
            else
            {
                feedbackPlayer.play(feedback);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            feedbackPlayer.stop(feedback, false);
        }
    }
}
