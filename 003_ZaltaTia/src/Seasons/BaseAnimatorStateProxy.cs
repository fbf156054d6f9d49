/*
 * Animator state behaviour that reports each state enter and exit to one listener, passing itself
 * cast to its concrete subclass TSelf along with the state info and layer.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class BaseAnimatorStateProxy<TListener, TSelf> : BaseStateMachineBehaviour
            where TListener : class, IAnimatorListener<TSelf>
            where TSelf : BaseAnimatorStateProxy<TListener, TSelf>

    {
        TListener listener;
        /// <summary>
        /// The listener is looked up through getComponentInAncestorsOrSelf on the first call and
        /// then cached, so later calls reuse it whatever animator they pass.
        /// </summary>
        protected TListener getListener(Animator _animator)
        {
            return listener ?? (listener = _animator.getComponentInAncestorsOrSelf<TListener>());
        }

        public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            base.OnStateEnter(_animator, _stateInfo, _layerIndex);
            TListener listener = getListener(_animator);
            listener.onAnimatorStateEnter((TSelf)this, _stateInfo, _layerIndex);
        }

        public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            base.OnStateExit(_animator, _stateInfo, _layerIndex);
            TListener listener = getListener(_animator);
            listener.onAnimatorStateExit((TSelf)this, _stateInfo, _layerIndex);
        }
    }
}
