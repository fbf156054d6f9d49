/*
 * Drives an animator state's playback from a float parameter rather than from elapsed time: on
 * entry and every update, the state is replayed at the normalized time held in the parameter named
 * by cursor.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	///<summary>A specific way of controlling the current time of an animation state.</summary>
	public abstract class NormalizeAnimationStateTime : BaseStateMachineBehaviour {
		//Variables.
		public string cursor = null;
		int cursorHash = 0;

		//Events.
		public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
			base.OnStateEnter(_animator, _stateInfo, _layerIndex);
			// Hashed on entry, and OnStateUpdate reuses the hash.
			cursorHash = Animator.StringToHash(cursor);
			_animator.Play(_stateInfo.fullPathHash, _layerIndex, _animator.GetFloat(cursorHash));
		}

		public override void OnStateUpdate(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
			base.OnStateUpdate(_animator, _stateInfo, _layerIndex);
			_animator.Play(_stateInfo.fullPathHash, _layerIndex, _animator.GetFloat(cursorHash));
		}
	}
}
