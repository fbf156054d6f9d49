namespace ZaltaTia.Seasons
{
	/// <summary>
	/// The black bands of the cutscene framing, held by the UI manager.
	/// </summary>
	public abstract class UIBlackBand : BaseMonoBehaviour
	{
	}
}
