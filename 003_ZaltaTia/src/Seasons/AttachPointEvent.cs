/*
 * Event data that tells whether something is below or above the attach distance.
 */
using Swing.Geometry;

namespace ZaltaTia.Seasons {
	public class AttachPointEvent : EventData {
		public enum State {
			BelowAttachDistance,
			AboveAttachDistance
		}

		public State state;
	}
}
