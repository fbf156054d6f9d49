namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SeasonSpiritTutorialChangeAbility {
		/// <summary>
		/// A bit index: SeasonSpiritTutorialChangeAbilityMask holds 1 shifted by these values.
		/// </summary>
		YapPreview,
		ChangeSeason,
		CutsceneOnNextSeasonChange,
	}
}
