/*
 * Autumn wind stone that counts active symbol activators into the save and takes one repair step
 * on each activation. The counts are written at Start and again on each activation. When a step
 * completes the repair, a StartMoving event is sent for the locust ring. Initialisation contexts
 * add nothing to the base behaviour.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
	// Autumn

	public class LocustSymbolDissolveFlockEvent : EventData
	{
	}

	public abstract class WindStoneCicada : BaseWindStone
	{
		protected override BranchId branchId { get { return BranchId.D; } }

		protected override void onInitFromContext(InitContext _context)
		{
			base.onInitFromContext(_context);

            // No context does anything beyond the base initialisation.
            switch (_context)
            {
            case InitContext.Scratch:
                break;
            case InitContext.Archive:
                break;
			case InitContext.SkipToComplete:
				break;
			case InitContext.SkipToNightmareDone:
				break;
			default:
				break;
			}
		}

		public LocustSymbolWindstoneActivator[] activators;

		protected override void Start()
		{
			base.Start();

			this.computeProgressActivator();
		}

		private void computeProgressActivator()
		{
			// Eel activators count as horizontal and every other active symbol as vertical; for
			// example 3 active activators with one Eel give 1 horizontal and 2 vertical.
			int horizontalCount = 0;
			int verticalCount = 0;

			foreach(LocustSymbolWindstoneActivator activator in this.activators)
			{
				// checkInit runs before isActive is read, so an activator not yet started still
				// reports its state.
				activator.checkInit();
				if (activator.isActive)
				{
                    if(activator.symbol == LocustSymbolType.Eel)
					{
						horizontalCount++;
					}
					else
					{
						verticalCount++;
					}
				}
			}

			GameSave.current.horizontalFoliageSymbolCount = horizontalCount;
			GameSave.current.verticalFoliageSymbolCount = verticalCount;
		}


		public void onActivation(LocustSymbolWindstoneActivator _activator)
		{
			// Counts are refreshed even after repair, so the save follows every activation.
			this.computeProgressActivator();

			if (this.repaired)
				return;

			this.repairStep(this.repairStepDone);
			// The ring move is sent only on the call where repaired becomes true, because later
			// calls return above.
			if (!this.repaired)
				return;

			var ringMove = new LocustRingMoveEvent();
			ringMove.state = LocustRingMoveEvent.State.StartMoving;
			ringMove.sender = this;
			ringMove.ring = LocustManager.locustRing;
			LocustManager.sendLocustEvent(ringMove);
		}
	}
}
