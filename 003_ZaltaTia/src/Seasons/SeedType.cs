namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SeedType {
		/// <summary>
		/// A collector only takes seeds of its own type. Default is 0, the value new fields
		/// start with.
		/// </summary>
		Default,
	}
}
