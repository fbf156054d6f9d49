using UnityEngine;
using UnityEngine.UI;

namespace ZaltaTia
{
	/// <summary>
	/// Shows the frame rate, averaged over updateInterval seconds of real time.
	/// </summary>
	public abstract class FpsCounter : BaseMonoBehaviour
	{
		public Text text;
		public float updateInterval = 0.5f;

		private int frames;
		private float elapsed;

		public float fps { get; private set; }

		protected override void Update()
		{
			base.Update();
			frames++;
			elapsed += Time.unscaledDeltaTime;
			if (elapsed >= updateInterval)
			{
				fps = frames / elapsed;
				frames = 0;
				elapsed = 0f;
				text.text = fps.ToString("0.0") + " fps";
			}
		}
	}
}
