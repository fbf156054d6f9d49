/*
 * Plays a loading screen through an Animator driven by show and hide triggers, while keeping its
 * own animatorState. show and hide set the expected state at once so repeated calls are ignored.
 * The animator overwrites that state through the proxy callback whenever one of its states is
 * entered. Animation runs in unscaled time, so it still plays while timeScale is zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ZaltaTia.Seasons
{
    public abstract class UILoadingScreen : BaseMonoBehaviour, IAnimatorListener<UILoadingScreenAnimatorStateProxy>
    {
        private static readonly int showTrigger = Animator.StringToHash("show");
        private static readonly int hideTrigger = Animator.StringToHash("hide");
        private static readonly int animateBool = Animator.StringToHash("animate");

        public Animator     animator;
        public RectTransform rootScaleLeftToRight;
        public Image        runningFox;

        private AnimatorState   animatorState;

        public enum AnimatorState
        {
            Invalid = 0,
            Invisible,
            Visible,
            Hidding,
        }

        protected override void Awake()
        {
            base.Awake();

            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        }

        public void show(bool _transitionLeftToRight = true, bool _whiteFox = true)
        {
            // Already visible: the trigger is skipped so the show animation is not restarted.
            if (animatorState == AnimatorState.Visible)
                return;

            if (runningFox)
                runningFox.color = _whiteFox ? Color.white : Color.black;

            // A scale of -1 mirrors the root horizontally, reversing the transition direction.
            rootScaleLeftToRight.localScaleX(_transitionLeftToRight ? 1 : -1);

            animatorState = AnimatorState.Visible;
            animator.SetTrigger(showTrigger);
        }

        public void hide()
        {
            // Hidding counts as visible in isVisible but still blocks a second hide trigger.
            if (animatorState == AnimatorState.Hidding || animatorState == AnimatorState.Invisible)
                return;

            animatorState = AnimatorState.Hidding;
            animator.SetTrigger(hideTrigger);
        }

        public Coroutine     hide(float _postWaitTime)
        {
            return StartCoroutine(hideCoroutine(_postWaitTime));
        }

        IEnumerator             hideCoroutine(float _postWaitTime)
        {
            hide();

            // Polls the instance registered in Manager.ui, not necessarily this one, until it
            // leaves Visible and Hidding, then waits the extra seconds.
            while (Manager.ui.loadingScreen.isVisible)
                yield return Wait.forNextFrame;

            yield return Wait.forSeconds(_postWaitTime);
        }

        public bool             isVisible { get { return animatorState == AnimatorState.Visible || animatorState == AnimatorState.Hidding; } }

        #region IAnimatorListener Implementation

        void IAnimatorListener<UILoadingScreenAnimatorStateProxy>.onAnimatorStateEnter(UILoadingScreenAnimatorStateProxy _proxy, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            // The proxy carries the state set up on the entered animator state; animate then
            // becomes true for Visible or Hidding and false otherwise.
            animatorState = _proxy.state;
            animator.SetBool(animateBool, isVisible);
        }

        void IAnimatorListener<UILoadingScreenAnimatorStateProxy>.onAnimatorStateExit(UILoadingScreenAnimatorStateProxy _proxy, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
        }

        #endregion
    }
}
