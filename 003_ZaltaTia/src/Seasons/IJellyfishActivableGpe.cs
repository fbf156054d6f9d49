namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IJellyfishActivableGpe {
		/// <summary>
		/// When true the jellyfish calls doActivationCutscene instead of onJellyFishActivate.
		/// </summary>
		bool requireActivationCutscene();
		void doActivationCutscene();
		void onJellyFishActivate();
	}
}
