namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IWaterSupport {
		/// <summary>
		/// The attached object is told each time the water changes.
		/// </summary>
		void attach(IWaterAttachable _waterAttachable);
	}
}
