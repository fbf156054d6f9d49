using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Color remap of the frame: two LUTs and the weight of lutTo over lutFrom.
	/// </summary>
	public class AmplifyParameters
	{
		public readonly Texture2D lutFrom;
		public readonly Texture2D lutTo;
		public readonly float blend;

		public AmplifyParameters(Texture2D _lutFrom, Texture2D _lutTo, float _blend)
		{
			lutFrom = _lutFrom;
			lutTo = _lutTo;
			blend = _blend;
		}
	}
}
