namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum QuestBranch {
		/// <summary>
		/// Passed as a step index: the trunk is step 0.
		/// </summary>
		Trunk,
	}
}
