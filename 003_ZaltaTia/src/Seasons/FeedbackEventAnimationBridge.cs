namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Sits beside an Animator and plays the feedbacks its state machine behaviours ask for
    /// through the FeedbackPlayer of the same object.
    /// </summary>
    public abstract class FeedbackEventAnimationBridge : BaseMonoBehaviour
    {
        public FeedbackPlayer feedbackPlayer;

        public void playFeedbackFromStateMachine(FeedbackController _feedbackController)
        {
            feedbackPlayer.play(_feedbackController);
        }

        public void stopFeedbackFromStateMachine(FeedbackController _feedbackController)
        {
            feedbackPlayer.stop(_feedbackController);
        }
    }
}
