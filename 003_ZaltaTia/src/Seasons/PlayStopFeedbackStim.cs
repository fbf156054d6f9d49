/*
 * Stim event carrying the FeedbackController that a receiver should play or stop.
 */
namespace ZaltaTia.Seasons
{
    public class PlayStopFeedbackStim : StimEvent
    {
        public FeedbackController feedbackController;
    }
}
