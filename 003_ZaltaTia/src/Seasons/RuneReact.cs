/*
 * Event payloads for rune reactions: a query that carries an accept flag, and an empty event.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	public class RuneReactQuery:EventData {
		public bool acceptQuery;
	}

	public class RuneReactEvent:EventData {
		
	}
}
