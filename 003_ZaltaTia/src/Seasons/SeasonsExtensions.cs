namespace ZaltaTia.Seasons {
	public static class SeasonsExtensions {
		/// <summary>
		/// Spring to Winter; Season.Global is not counted.
		/// </summary>
		public const int SEASON_COUNT = 4;
	}
}
