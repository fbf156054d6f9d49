/*
 * Stim factory that puts its assigned FeedbackController into a new PlayStopFeedbackStim on each
 * call.
 */
namespace ZaltaTia.Seasons
{
    public abstract class PlayStopFeedbackStimFactory : BaseMonoBehaviour, IStimFactory
    {
        public FeedbackController feedbackController;

        StimEvent IStimFactory.createStim()
        {
            return new PlayStopFeedbackStim
            {
                feedbackController = feedbackController
            };
        }
    }
}
