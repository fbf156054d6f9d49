namespace ZaltaTia
{
	public enum TwistReleasableMode
	{
		Activation,
		Merge,
	}

	/// <summary>
	/// Something the player releases by twisting: startTwist, then doReleaseStep at each step until
	/// shouldEndTwist, then endTwist.
	/// </summary>
	public interface ITwistReleasable
	{
		void startTwist();
		void doReleaseStep();
		void endTwist();
		bool shouldEndTwist { get; }
		TwistReleasableMode mode { get; }
	}
}
