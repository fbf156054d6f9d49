namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SkipFlag {
		/// <summary>
		/// Bit indices: SkippableMask holds 1 shifted by these values. The tree names none yet.
		/// </summary>
	}
}
