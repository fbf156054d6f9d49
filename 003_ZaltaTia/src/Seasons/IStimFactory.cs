namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IStimFactory {
		/// <summary>
		/// Returns the stim to send, or null when there is nothing to send.
		/// </summary>
		StimEvent createStim();
	}
}
