namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Front lights draw in the FrontLight pass only, Back lights in the BackLight pass only.
	/// </summary>
	public enum LightType
	{
		Front,
		Back,
		FrontAndBack,
	}
}
