namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Adds its own values to a block that another component has filled, after that component.
	/// </summary>
	public interface IMaterialPropertyBlockFeeder
	{
		void feed(SwingMaterialPropertyBlock _block);
	}
}
