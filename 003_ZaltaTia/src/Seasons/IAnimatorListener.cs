/*
 * Delivers animator state enter and exit calls to a listener, along with the proxy involved.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public interface IAnimatorListener<in TProxy> {
		/// <summary>
		/// TProxy is contravariant, so a listener for a base proxy type also serves derived ones.
		/// </summary>
		void onAnimatorStateEnter(TProxy _proxy,AnimatorStateInfo _stateInfo,int _layerIndex);
		void onAnimatorStateExit(TProxy _proxy,AnimatorStateInfo _stateInfo,int _layerIndex);
	}
}
