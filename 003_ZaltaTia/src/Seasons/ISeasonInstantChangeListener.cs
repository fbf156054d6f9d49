namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ISeasonInstantChangeListener {
		void onSeasonInstantChange(Season _season);
	}
}
