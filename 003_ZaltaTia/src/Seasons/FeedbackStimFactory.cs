/*
 * Picks a feedback stim type from the emitter's tag. Yap tags give a regular or fullscreen yap
 * stim that carries the sending FeedbackPlayer. Explosion and bushMove tags give their own stims,
 * and any other tag gives null, which StimUtility.sendStim skips.
 */
using UnityEngine.Serialization;

namespace ZaltaTia.Seasons
{
    public abstract class FeedbackStimFactory : BaseMonoBehaviour, IStimFactory
    {
        public FeedbackPrefab feedbackSpawner;
        /// <summary>
        /// Lets Unity load values saved under the field name stim into stimEmitter.
        /// </summary>
        [FormerlySerializedAs("stim")]
        public StimEmitter stimEmitter;

        StimEvent IStimFactory.createStim()
        {
            BaseFeedbackStim stim;

            if (stimEmitter.tag == Feedback.bank.tag.yap)
            {
                BaseYapStim yapStim;
                if (!stimEmitter.fullscreen)
                {
                    yapStim = new YapStim();
                }
                else
                {
                    yapStim = new FullscreenYapStim();
                }

                // The as cast leaves feedbackPlayer null when the sender is not a FeedbackPlayer.
                yapStim.feedbackPlayer = stimEmitter.sender as FeedbackPlayer;

                stim = yapStim;
            }
            else if (stimEmitter.tag == Feedback.bank.tag.explosion)
            {
                stim = new ExplosionStim();
            }
            else if (stimEmitter.tag == Feedback.bank.tag.bushMove)
            {
                stim = new BushMoveStim();
            }
            else
            {
                return null;
            }

            stim.fullscreen = stimEmitter.fullscreen;
            return stim;
        }
    }
}
