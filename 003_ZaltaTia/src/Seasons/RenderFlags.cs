using System;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Diffuse elements are also drawn in the Z prepass and the water reflection passes; an
	/// element without it is forward only. Static elements are pre-culled once.
	/// </summary>
	[Flags]
	public enum RenderFlags
	{
		None = 0,
		Diffuse = 1 << 0,
		Static = 1 << 1,
		Default = Diffuse,
	}
}
