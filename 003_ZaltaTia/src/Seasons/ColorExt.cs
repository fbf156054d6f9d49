using UnityEngine;

namespace ZaltaTia.Seasons
{
	public static class ColorExt
	{
		public static Color orange
		{
			get { return new Color(1f, 0.5f, 0f, 1f); }
		}

		/// <summary>
		/// A copy with alpha replaced.
		/// </summary>
		public static Color a(this Color _this, float _a)
		{
			_this.a = _a;
			return _this;
		}

		/// <summary>
		/// A copy with alpha replaced, _a from 0 to 1.
		/// </summary>
		public static Color32 a(this Color32 _this, float _a)
		{
			_this.a = (byte)Mathf.RoundToInt(Mathf.Clamp01(_a) * 255f);
			return _this;
		}
	}
}
