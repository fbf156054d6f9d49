/*
 * Declares two event payloads: a start/stop state with an edge-transition flag, and an empty
 * retract event.
 */
using UnityEngine;


namespace ZaltaTia.Seasons
{
	public class StuckOnPlatformEvent : EventData
    {
        public enum State
        {
            Start,
            Stop
        }

        public State state;
        public bool allowEdgeTransition;
    }

    public class RetractEvent : EventData
    {
    }
}
