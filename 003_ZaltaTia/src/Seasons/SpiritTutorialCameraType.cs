namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum SpiritTutorialCameraType {
		/// <summary>
		/// None is 0: the camera subject is left as it is.
		/// </summary>
		None,
		DisableSubject,
	}
}
