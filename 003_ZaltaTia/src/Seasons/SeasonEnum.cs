namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum Season {
		/// <summary>
		/// The four seasons are 0 to 3 in this order: SeasonMask bits, PlayerController.Power and
		/// SeasonsExtensions.SEASON_COUNT rest on it. Global comes after them and is no season of
		/// its own.
		/// </summary>
		Spring,
		Summer,
		Autumn,
		Winter,
		Global,
	}
}
