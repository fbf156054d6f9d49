/*
 * Pulls the first attractable found under a trigger's activator toward attractionCenter, holding
 * only one actor at a time.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class LandingZone : BaseMonoBehaviour, IEventListener<TriggerData>, IAttractor
	{
		public Transform attractionCenter;
		IAttractable attractedActor;


		void IAttractor.attractionBegin(IAttractable _attractable)
		{
		}

		void IAttractor.attractionComplete(IAttractable _attractable)
		{
		}

		void IAttractor.attractionCancelled(IAttractable _attractable)
		{
			attractedActor = null;
		}

		Transform IAttractor.attractionTransform()
		{
			return attractionCenter;
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			// don't allow attraction if a cicada is already attracted
			if (attractedActor != null) return;

			var _attractable = (IAttractable) _data.activator.GetComponentInChildren(typeof(IAttractable));
			if (_attractable == null) return;

			// The actor is recorded only if it accepts. Only a cancellation clears it, so after a
			// completed attraction later triggers are ignored.
			if (!_attractable.attract(this)) return;

			attractedActor = _attractable;
		}
	}
}
