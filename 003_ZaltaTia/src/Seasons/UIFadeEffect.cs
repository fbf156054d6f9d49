using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// One look of the screen fade. Its graphic shows the fade opacity as its alpha and is hidden
	/// while fully transparent.
	/// </summary>
	public abstract class UIFadeEffect : BaseMonoBehaviour
	{
		public enum Type
		{
			BlackFade,
			WhiteFade,
			CircleInCircleOut,
		}

		public Type type;
		public Graphic graphic;

		public void apply(float _opacity)
		{
			graphic.enabled = _opacity > 0f;
			Color color = graphic.color;
			color.a = _opacity;
			graphic.color = color;
		}
	}
}
