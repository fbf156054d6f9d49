/*
 * Forwards each time the animator enters or leaves this state to the CrawlerController on the
 * animator's object or an ancestor. The proxy passes itself along, so the controller can read
 * which state it stands for.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Tells the crawler owning the animator when its animator enters or leaves this state.
    /// </summary>
    public abstract class CrawlerAnimatorStateProxy : BaseStateMachineBehaviour
    {
        /// <summary>
        /// The crawler state this proxy stands for. It is public, so the controller can read it
        /// from the proxy it receives.
        /// </summary>
        public CrawlerController.AnimatorState state;

        CrawlerController controller;

        CrawlerController getController(Animator _animator)
        {
            // The lookup runs until a controller is found, and the result is reused after that.
            return controller ?? (controller = _animator.getComponentInAncestorsOrSelf<CrawlerController>());
        }

        public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            base.OnStateEnter(_animator, _stateInfo, _layerIndex);
            // The base class handles the state first, then the controller is told.
            getController(_animator).onAnimatorStateEnter(this, _stateInfo, _layerIndex);
        }

        public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex)
        {
            base.OnStateExit(_animator, _stateInfo, _layerIndex);
            getController(_animator).onAnimatorStateExit(this, _stateInfo, _layerIndex);
        }
    }
}
