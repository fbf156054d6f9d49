namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public enum UpdateMode {
		/// <summary>
		/// EveryFrame updates once a frame; OnTransformChange only in the frames where the
		/// component's transform moved, turned or scaled (and once right after registration).
		/// </summary>
		EveryFrame,
		OnTransformChange,
	}
}
