using UnityEngine;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IWindBlocker {
		bool blocking { get; }
		/// <summary>
		/// Where the wind stops while this blocker is in its way.
		/// </summary>
		Vector2 blockingPosition { get; }

		void onWindEnterBlocker(Wind _wind);
		void onWindExitBlocker(Wind _wind);
	}
}
