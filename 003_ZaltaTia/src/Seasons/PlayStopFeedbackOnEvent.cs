/*
 * Drives a FeedbackPlayer from PlayStopFeedbackStim events: the Enter state plays the stim's
 * feedback controller and Exit stops it. StimUtility.sendStim sets that state from the value its
 * caller passes.
 */
using System;

namespace ZaltaTia.Seasons
{
    public abstract class PlayStopFeedbackOnEvent : BaseMonoBehaviour, IEventListener<PlayStopFeedbackStim>
    {
        public FeedbackPlayer player;

        void IEventListener<PlayStopFeedbackStim>.onEvent(PlayStopFeedbackStim _data)
        {
            switch (_data.state)
            {
                case StimEventState.Enter:
                    player.play(_data.feedbackController);
                    break;
                case StimEventState.Exit:
                    player.stop(_data.feedbackController);
                    break;
                default:
                    // Any other StimEventState value is rejected with an exception.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
