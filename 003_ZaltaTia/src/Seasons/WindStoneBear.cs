/*
 * Summer wind stone repaired one liana at a time. A request to propagate is forwarded to the liana
 * at the current step, and only one liana retracts at a time. Requests that arrive meanwhile are
 * queued and are re-sent to this object when the matching RetractEvent arrives. That RetractEvent
 * is also what counts the repair step. When loaded from the archive, lianas of steps already done
 * are propagated instantly.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Swing;

namespace ZaltaTia.Seasons
{
	// Summer

	public abstract class WindStoneBear :
		BaseWindStone,
		IEventListener<PropagationEvent>,
		IEventListener<RetractEvent>
	{
		protected override BranchId branchId { get { return BranchId.A; } }

		[Header("LD Specific")]
		[Tooltip("Liana that will retract, and then increase the activation count of the stone")]
		[FormerlySerializedAs("preActivationObjects")]
		public GameObject[] lianaObjects;

		protected override void onInitFromContext(InitContext _context)
		{
			base.onInitFromContext(_context);

			switch(_context)
			{
			case InitContext.Archive:
				{
					// Clamped to the liana count; for example with 5 steps done and 3 lianas only
					// the 3 lianas are propagated.
					int stepsInit = Mathf.Min(this.repairStepDone, this.lianaObjects.Length);
					if (stepsInit > 0)
					{
						var propagationEvent = new PropagationEvent();
						propagationEvent.sender = this;
						propagationEvent.type = PropagationEvent.Type.InstantPropagate;
						for(int i=0;i<stepsInit;++i)
						{
							GameObject liana = this.lianaObjects[i];
							liana.sendEvent(propagationEvent);
						}
					}
				}
				break;

            default:
                break;
            }
		}

		private bool propagationOccuring = false;

		void IEventListener<RetractEvent>.onEvent(RetractEvent _data)
		{
			// A retract ends the running propagation and counts a repair step by passing the
			// current repairStepDone to repairStep.
			this.propagationOccuring = false;
			this.repairStep(this.repairStepDone);

			if (this.pendingProagationEvent.Count > 0)
			{
				PropagationEvent pending = this.pendingProagationEvent[0];
				this.pendingProagationEvent.RemoveAt(0);
				// Re-sending the queued request to this object sends it back through the
				// PropagationEvent handler, now with no propagation running.
				this.gameObject.sendEvent(pending);
			}
		}

		void IEventListener<PropagationEvent>.onEvent(PropagationEvent _data)
		{
			// Only RequestPropagate starts a step; InstantPropagate and other types are ignored
			// here.
			if(_data.type != PropagationEvent.Type.RequestPropagate)
				return;

			if (this.repaired)
				return;

			// While a liana is still retracting, the request is queued instead of dropped.
			if (this.propagationOccuring)
			{
				PropagationEvent pending = new PropagationEvent();
				pending.type = _data.type;
				pending.sender = this;
				this.pendingProagationEvent.Add(pending);
				return;
			}


			this.writeArchive(1, 0);

			// The last step moves the stone to ActiveNoPlayerInput; for example with 3 steps this
			// happens when repairStepDone is 2.
			if (this.repairStepDone >= this.repairStepCount - 1)
				this.goToSubjectState(SubjectState.ActiveNoPlayerInput);

			// repairStepDone picks the liana, so the lianas array needs at least repairStepCount
			// entries.
			this.lianaObjects[this.repairStepDone].sendEvent(_data);
			this.propagationOccuring = true;

		}

		/// <summary>
		/// First in, first out: the oldest queued request is re-sent first.
		/// </summary>
		readonly List<PropagationEvent> pendingProagationEvent =
			new List<PropagationEvent>(2);
	}
}
