namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum StimEventState {
		/// <summary>
		/// Enter is 0, when an emitter starts touching a sensor; Exit when it leaves it.
		/// </summary>
		Enter,
		Exit,
	}
}
