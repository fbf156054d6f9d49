namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SpiritFilterTriggerMove {
		/// <summary>
		/// None is 0 and lets the trigger pass from either side.
		/// </summary>
		None,
		LeftToRight,
		RightToLeft,
	}
}
