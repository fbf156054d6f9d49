namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Root of the objects of one slice in a page: render elements below it are drawn by the
	/// slice with that id.
	/// </summary>
	public abstract class RenderSlicePage : BaseMonoBehaviour
	{
		public RenderSliceID id;
	}
}
