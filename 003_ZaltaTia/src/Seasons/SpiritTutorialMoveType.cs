namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SpiritTutorialMoveType {
		/// <summary>
		/// None is 0: a stele event with no move leaves the spirit as it is.
		/// </summary>
		None,
		MoveInFrontOfPlayerAuto,
		MoveToEndOfPath,
		DeprecatedUseMoveInFrontOfPlayerAutoReverse,
		Stop,
		MoveToNextStop,
	}
}
