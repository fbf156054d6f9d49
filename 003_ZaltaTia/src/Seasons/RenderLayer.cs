using System;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// One engine layer, chosen by its index (0 to 31).
	/// </summary>
	[Serializable]
	public struct RenderLayer
	{
		public int index;

		/// <summary>
		/// The layer as a culling mask: layer 5 gives 32.
		/// </summary>
		public int bitValue { get { return 1 << index; } }

		public static explicit operator int(RenderLayer _layer)
		{
			return _layer.index;
		}
	}
}
