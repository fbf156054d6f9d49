namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum MeteorTravelLinkId {
		/// <summary>
		/// None is 0: the meteor travel is linked to no other.
		/// </summary>
		None,
		TallgrassForeground1,
		TallgrassForeground2,
		TallgrassBackground1,
		TallgrassBackground2,
		FoliageTop,
	}
}
