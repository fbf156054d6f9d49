/*
 * Shows or hides a guardian spirit by firing animator triggers, each with an instant variant.
 * Because the state starts as Invalid, the first show or hide always fires a trigger, and repeated
 * calls for the current state fire nothing.
 */
using UnityEngine;

using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
public abstract class SpiritGuardian : BaseMonoBehaviour
{
    enum State
    {
        Invalid,

        Invisible,
        Visible,
    }
    State state;

    [System.Serializable]
    public class AnimParam
    {
        public Animator animator;

        public void setTrigger(int _trigger) => animator.SetTrigger(_trigger);

        public static readonly int visible         = Animator.StringToHash("visible");
        public static readonly int visibleInstant  = Animator.StringToHash("visible instant");
        public static readonly int invisible       = Animator.StringToHash("invisible");
        public static readonly int invisibleInstant = Animator.StringToHash("invisible instant");
    }
    [Flatten(false)]
    public AnimParam animParam;
    
    #region Public

    public void show(bool _instant = false) => goToState(State.Visible, _instant);
    public void hide(bool _instant = false) => goToState(State.Invisible, _instant);

    void goToState(State _state, bool _instant = false)
    {
        if (state == _state) return;
        state = _state;

        switch (_state)
        {
            case State.Visible:   animParam.setTrigger(_instant ? AnimParam.visibleInstant  : AnimParam.visible); break;
            case State.Invisible: animParam.setTrigger(_instant ? AnimParam.invisibleInstant : AnimParam.invisible); break;
        }
    }

    /// <summary>
    /// True only after show; both Invalid and Invisible read as not visible.
    /// </summary>
    public bool visible => state == State.Visible;

    #endregion
}

} // namespace ZaltaTia.Seasons
