/*
 * Forwards animator state enter and exit to the cached Snowtree, passing this proxy so its state
 * field identifies the state. The base enter runs first so the controller exists before use.
 */
using UnityEngine;
namespace ZaltaTia.Seasons {
    public abstract class SnowtreeAnimatorStateProxy : SnowtreeAnimatorBehaviour {
        public Snowtree.AnimatorState state;

        public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
            base.OnStateEnter(_animator, _stateInfo, _layerIndex);
            controller.onAnimatorStateEnter(this, _stateInfo, _layerIndex);
        }

        public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
            base.OnStateExit(_animator, _stateInfo, _layerIndex);
            controller.onAnimatorStateExit(this, _stateInfo, _layerIndex);
        }
    }
}
