using Swing;
using ZaltaTia;
using Swing.Geometry;
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{

/// <summary>
/// Opening in a path that opens as the eel's body reaches it and closes once the body leaves it.
/// </summary>
public abstract class EelVortex : BaseMonoBehaviour
{
    public enum Type
    {
        Entrance,
        Exit
    }

    public enum State
    {
        Invalid,
        Opened,
        Closed
    }

    [Serializable]
    public class AnimParams
    {
        public readonly static int openHash = Animator.StringToHash("open");
        public readonly static int openInstantHash = Animator.StringToHash("open instant");
        public readonly static int closeHash = Animator.StringToHash("close");
        public readonly static int closeInstantHash = Animator.StringToHash("close instant");
        public Animator animator;

        public void triggerOpen(bool _instant)
        {
            animator.SetTrigger(_instant ? openInstantHash : openHash);
        }

        public void triggerClose(bool _instant)
        {
            animator.SetTrigger(_instant ? closeInstantHash : closeHash);
        }
    }

    public Type type;
    [Header("internal")]
    public AnimParams animParams;
    public float openDistance = 1.0f;
    public FeedbackPlayer feedbackPlayer;
    public RibbonAttachPoint attachPoint;

    //==========================
    private State state = State.Invalid;

    //==========================
    private float distMax;

    //==========================
    private void goToState(State _state, bool _instant = false)
    {
        // Repeating the current state is ignored, so frequent onEelMove calls do not retrigger
        // animation or feedback. Starting at Invalid makes the first open or close always apply.
        if (_state == state)
        {
            return;
        }

        state = _state;

        switch (state)
        {
            case State.Opened:
                animParams.triggerOpen(_instant);
                // Instant changes, used when hiding or restoring, play no feedback.
                if (!_instant)
                {
                    feedbackPlayer.play(Feedback.bank.eelVortex.open);
                }
                break;

            case State.Closed:
                animParams.triggerClose(_instant);
                if (!_instant)
                {
                    feedbackPlayer.play(Feedback.bank.eelVortex.close);
                }
                break;
        }
    }

    public void open(bool _instant = false)
    {
        goToState(State.Opened, _instant);
    }

    public void close(bool _instant = false)
    {
        goToState(State.Closed, _instant);
    }

    /// <summary>
    /// Does nothing while Invalid, so a vortex reacts only after its first open or close. Opens
    /// when the attach point lies past the body's back and at most openDistance beyond its front,
    /// e.g. body at 4..6 m with openDistance 1 opens for 4 &lt; attach &lt;= 7. Closes when the
    /// attach point is before the body's back or more than openDistance beyond its front.
    /// </summary>
    public void onEelMove(float _distMin, float _distMax)
    {
        // Kept for hasHeadInside.
        distMax = _distMax;
        float attach = attachPoint.attachDistance;

        switch (state)
        {
            case State.Closed:
                if (attach <= _distMax + openDistance && attach > _distMin)
                {
                    open();
                }
                break;

            case State.Opened:
                if (attach < _distMin || _distMax + openDistance < attach)
                {
                    close();
                }
                break;
        }
    }

    public bool hasHeadInside()
    {
        // Before any move distMax is 0, so this is false.
        return distMax > attachPoint.attachDistance;
    }
}

}
