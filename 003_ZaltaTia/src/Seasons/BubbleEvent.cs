using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public class BubbleGrabQuery : EventData
	{
		/// <summary>
		/// Answer field carried on the query alongside the sender.
		/// </summary>
		public bool acceptQuery;
	}

	public class BubbleMergeQuery : EventData
	{
		/// <summary>
		/// Answer field carried on the query alongside the sender.
		/// </summary>
		public bool acceptQuery;
    }

    public class BubbleEvent : EventData
    {
        public enum State
        {
			Grab,		// to be send to the bubble, ask them to grab something
			Release,	// to be send to the bubble, ask them to release something
			Merge		// to be add on the actuator, summon one a bubble on its position,
						// carried by the player or not. Will be grab or close enought to
						// the player to be grabbed
        }

        public State state;
    }
}
