namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum QuestState {
		/// <summary>
		/// Unavailable: its prerequisites are not met. Error: completed although unavailable.
		/// </summary>
		Unavailable,
		Uncompleted,
		Started,
		Completed,
		Error,
	}
}
