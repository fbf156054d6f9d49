namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ICutscene {
		/// <summary>
		/// Data handed over by whoever plays the cutscene; its actions read it back.
		/// </summary>
		CutsceneContext context { get; set; }
		bool isPlaying { get; }

		bool isSkipable();
		void play();
		void pause();
		void unpause();
		void skip();
		void stop();
		void setPlaybackSpeedFactor(float _factor);
	}
}
