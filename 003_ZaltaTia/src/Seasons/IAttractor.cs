using UnityEngine;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IAttractor {
		/// <summary>
		/// The point the attracted object moves to.
		/// </summary>
		Transform attractionTransform();

		void attractionBegin(IAttractable _attractable);
		void attractionComplete(IAttractable _attractable);
		void attractionCancelled(IAttractable _attractable);
	}
}
