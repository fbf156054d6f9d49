namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum LocustSymbolType {
		/// <summary>
		/// One symbol per windstone animal, in BranchId order.
		/// </summary>
		Bear,
		Crane,
		Eel,
		Cicada,
	}
}
