/*
 * Event that a receiver marks as accepted by calling takeQuery.
 */
namespace ZaltaTia.Seasons
{
	public class SeedQueryEvent : EventData
	{
		public bool queryAccepted { get; private set; }

		public void takeQuery()
		{
			queryAccepted = true;
		}
	}
}
