/*
 * A water target that a rain tree raises or lowers by levels. It reports whether it can change,
 * its starting and current level, and whether a change is still running.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IRainTreeTarget {
		bool canAddWater { get; }
		bool canRemoveWater { get; }
		bool hasMultiLevel { get; }
		int startingLevel { get; }
		int currentLevel { get; }
		/// <summary>
		/// Where the rain drops hit the water.
		/// </summary>
		Transform collisionPlane { get; }

		void addWater();
		void removeWater();
		bool levelChangeInProgress();
	}
}
