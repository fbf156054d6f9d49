namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IUpdatable {
		/// <summary>
		/// Called by UpdateManager in its pass, as the UpdateMode given at registration asks.
		/// </summary>
		void update();
	}
}
