/*
 * Keeps a static list of enabled slots. A lookup returns the first slot, in registration order,
 * whose category matches and that is not full, or null when none qualifies; destroyed entries are
 * skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Gateway to slots
	/// </summary>
	public static class GpeSlotManager
	{
		public static List<GpeSlot> slots = new List<GpeSlot>();

		public static void register( GpeSlot _slot )
		{
			slots.Add( _slot );
		}

		public static void unregister( GpeSlot _slot )
		{
			slots.Remove( _slot );
		}

		public static GpeSlot findFirstFreeSlot( GpeSlot.Category _category )
		{
			for( int i=0 ; i<slots.Count ; i++ )
			{
				GpeSlot slot = slots[i];

				if( slot && slot.category == _category && !slot.full )
					return slot;
			}

			//assert
			return null;
		}
	}
}
