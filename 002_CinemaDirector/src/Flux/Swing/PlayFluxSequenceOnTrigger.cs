/*
 * Starts the sequence when a trigger reports state value 0, unless it is already playing, first
 * resetting a reversed speed to forward.
 */
using Flux;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Flux.Swing
{
	public class PlayFluxSequenceOnTrigger : MonoBehaviour, IEventListener<TriggerData>, __IEventListenerInternal
	{
		public FSequence sequence;

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (_data.state != 0)
			{
				return;
			}
			if (!sequence.IsPlaying)
			{
				if (sequence.Speed < 0f)
				{
					sequence.Speed = 1f;
				}
				sequence.Play();
			}
		}
	}
}
