namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IAudioAttenuationSource {
		/// <summary>
		/// True when the values below changed since they were last read.
		/// </summary>
		bool IsAttenuationSourceDirty();
		float EvalutateDistance(AudioNode _node);
		float EvaluateAttenuationMultiplier(AudioNode _node);
		float EvaluatePanning(AudioNode _node);
	}
}
