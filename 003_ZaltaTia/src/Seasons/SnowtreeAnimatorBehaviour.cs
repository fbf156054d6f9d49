/*
 * Animator state base that, on each state enter, finds the Snowtree on the animator's object or
 * its ancestors and caches it for subclasses.
 */
namespace ZaltaTia.Seasons {
    public abstract class SnowtreeAnimatorBehaviour : BaseStateMachineBehaviour {
        protected Snowtree controller;

        void findController(UnityEngine.Animator _animator) {
            if (controller) return;
            controller = _animator.getComponentInAncestorsOrSelf<Snowtree>();
        }

        public override void OnStateEnter(UnityEngine.Animator _animator, UnityEngine.AnimatorStateInfo _stateInfo, int _layerIndex) {
            base.OnStateEnter(_animator, _stateInfo, _layerIndex);
            findController(_animator);
        }
    }
}
