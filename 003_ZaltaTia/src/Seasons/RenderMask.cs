namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A renderer drawn only into the mask buffer of its type, never in the object pass.
	/// </summary>
	public abstract class RenderMask : RenderObject
	{
		public enum Type
		{
			Visibility,
			SeasonTransition,
			WindArea,
			Distortion,
		}

		public Type type;
	}
}
