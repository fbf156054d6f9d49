/*
 * On trigger enter, sets the sequence speed to -1, jumps the sequence to skipFrame or to its
 * length, and pauses it there.
 */
using Flux;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Flux.Swing
{
	public class SkipFluxSequenceOnTrigger : MonoBehaviour, IEventListener<TriggerData>, __IEventListenerInternal
	{
		public FSequence sequence;

		public bool specificFrame;

		[global::ZaltaTia.DependsOn("specificFrame", global::ZaltaTia.DependsOnAttribute.Mode.True, false, false)]
		public int skipFrame;

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (_data.state == TriggerData.State.Enter)
			{
				// Speed stays negative afterwards, and PlayFluxSequenceOnTrigger resets it before
				// replaying.
				sequence.Speed = -1f;
				sequence.Play(specificFrame ? skipFrame : sequence.Length);
				sequence.Pause();
			}
		}
	}
}
