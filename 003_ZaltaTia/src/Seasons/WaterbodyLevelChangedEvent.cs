/*
 * Event data carrying the previous, new and maximum levels of a water body.
 */
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public class WaterbodyLevelChangedEvent : EventData
	{
		public int levelPrev;
		public int levelNew;
		public int levelMax;
	}

} // namespace ZaltaTia.Seasons
