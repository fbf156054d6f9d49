/*
 * Relays a propagation along a chain of links, each of which fires at most once. A link accepts a
 * trigger only after a PropagationEvent has reached it or when forcePropagation is set. It then
 * sends a PropagationEvent to the next object in the sequence. A forced link that was not yet
 * reached also walks back through the previous objects and sends each one an InstantPropagate
 * event.
 */
using System;
using Swing.Geometry;
using UnityEngine;
using Random = System.Random;


namespace ZaltaTia.Seasons
{
	public abstract class LianaPropagationLink : BaseMonoBehaviour, IEventListener<TriggerData>, IEventListener<PropagationEvent>
	{
		[FlattenAttribute(false)]
		public PropagationLink link;

		public bool forcePropagation;
		[DependsOn("forcePropagation")]
		public bool forcePropagationOnStart;

		private bool canPropagate;
		private bool propagationDone;

		protected override void Start()
		{
			base.dummy_Start();
			link.start(this);
			if (forcePropagationOnStart)
			{
				// After waiting until the end of the frame, the coroutine sends a TriggerData to
				// this object, which goes through the same checks as any other trigger.
				StartCoroutine(forcePropagationOnStartEnOfFrame());
			}
		}

		private System.Collections.IEnumerator forcePropagationOnStartEnOfFrame()
		{
			yield return new WaitForEndOfFrame();
			gameObject.sendEvent(new TriggerData());
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (propagationDone)
			{
				return;
			}
			if (!canPropagate && !forcePropagation)
			{
				return;
			}

			link.nextInSequence.gameObject.sendEvent(new PropagationEvent{sender = this});

			// The walk back stops at the first previous object that has no LianaPropagationLink,
			// after that object has itself been sent the event.
			if (forcePropagation && !canPropagate)
			{
				GameObject               previous = link.previousInSequence;
				var ev = new PropagationEvent(){sender=this, type = PropagationEvent.Type.InstantPropagate};
				while (previous)
				{
					previous.gameObject.sendEvent(ev);
					var previousLink = previous.GetComponent<LianaPropagationLink>();
					previous = previousLink ? previousLink.link.previousInSequence : null;
				}
			}
			propagationDone = true;
		}

		void IEventListener<PropagationEvent>.onEvent(PropagationEvent _data)
		{
			// Any PropagationEvent, whatever its type, unlocks this link for later triggers.
			canPropagate = true;
		}
	}
}
