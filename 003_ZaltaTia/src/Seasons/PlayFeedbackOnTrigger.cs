/*
 * Plays a feedback at the object's current position when a trigger event reports an enter or an
 * exit, using enterFeedback or exitFeedback respectively.
 */
using System;

namespace ZaltaTia.Seasons
{
    public abstract class PlayFeedbackOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        public FeedbackController enterFeedback;
        public FeedbackController exitFeedback;

        void IEventListener<TriggerData>.onEvent(TriggerData _data)
        {
            switch (_data.state)
            {
                case TriggerData.State.Enter:
                    
                    // An unassigned feedback is skipped rather than played.
                    if (enterFeedback)
                        Manager.feedback.play(enterFeedback, transform.position, this);
                    
                    break;
                case TriggerData.State.Exit:
                    
                    if (exitFeedback)
                        Manager.feedback.play(exitFeedback, transform.position, this);
                    
                    break;
                // Any state besides Enter and Exit throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
