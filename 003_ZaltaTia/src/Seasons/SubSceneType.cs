namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SubSceneType {
		/// <summary>
		/// The three scenes of a streaming page; SubSceneTypeMask shifts by these values. -1
		/// stands for no match.
		/// </summary>
		LD,
		LA,
		SD,
	}
}
