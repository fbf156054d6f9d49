namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum Quest {
		/// <summary>
		/// Global quests first, then the counters, then the quests held once per branch A to D
		/// (see QuestUtility.isBranchQuest).
		/// </summary>
		CutsceneIntro,
		SpiritIntro,
		SpiritRealWorldIntro,
		Part1Ritual,
		Part2Ritual,
		FoxGuardian,
		Credits,
		BridgeJumpSuccessful,
		NightmareDialogStrengthToFight,
		FoliageAltarTravelRevealed,
		FoxSpiritReceptacle,
		FirstSeasonChange,

		BearDialog,
		SwampUndergroundWindstoneWind,
		VerticalFoliageSymbolCount,
		HorizontalFoliageSymbolCount,
		BearDialogPortalToHub,

		BranchGuardian,
		BranchSeason,
		BranchWind,
		BranchNightmare,
		BranchNightmareReturnDone,
		BranchAltarRevealed,
		BranchAltarActivated,
		BranchCollectableFresco,
		BranchCollectableDream,
		BranchBearWindstoneDialog,
	}
}
