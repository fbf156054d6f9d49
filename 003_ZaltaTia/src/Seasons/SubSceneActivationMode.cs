namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SubSceneActivationMode {
		/// <summary>
		/// Default is 0, what the app options fall back to.
		/// </summary>
		Default,
	}
}
