/*
 * An event carrying a ring movement request and the ring it targets.
 */
namespace ZaltaTia.Seasons
{
	public class LocustRingMoveEvent : EventData
	{
		public enum State
		{
			EnterSlot,
			StartMoving,
			StopMoving,
			FollowPlayer,
		}

		public State state;
		public LocustRing ring;
	}
}
