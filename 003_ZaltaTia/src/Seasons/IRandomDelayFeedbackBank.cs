namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A feedback bank that names the feedback FeedbackRandomDelay plays after each random delay.
	/// </summary>
	public interface IRandomDelayFeedbackBank
	{
		FeedbackController randomDelayFeedback { get; }
	}
}
