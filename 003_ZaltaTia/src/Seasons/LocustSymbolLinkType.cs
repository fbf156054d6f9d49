namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum LocustSymbolLinkType {
		/// <summary>
		/// Matches the symbol states of LocustLink: neutral, static, and changing with the season.
		/// </summary>
		Neutral,
		Static,
		ChangeDependingSeason,
	}
}
