using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Static registry of the enabled meteor travels.
	/// </summary>
	public static class MeteorTravelManager
	{
		static readonly List<MeteorTravel> meteorTravels = new List<MeteorTravel>();

		public static void register(MeteorTravel _travel)
		{
			if (!meteorTravels.Contains(_travel))
				meteorTravels.Add(_travel);
		}

		public static void unregister(MeteorTravel _travel)
		{
			meteorTravels.Remove(_travel);
		}

		/// <summary>
		/// Returns the first registered travel of this mode and link id, or null if none match.
		/// </summary>
		public static MeteorTravel findMeteorTravel(MeteorTravel.Mode _mode, MeteorTravelLinkId _id)
		{
			foreach (var travel in meteorTravels)
			{
				if (travel.mode == _mode && travel.linkedTravelId == _id)
					return travel;
			}
			return null;
		}
	}
}
