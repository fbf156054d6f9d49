using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// A one-pixel-high ramp texture sampled from a gradient, built on first use.
	/// </summary>
	public abstract class GradientTexture : BaseScriptableObject
	{
		public Gradient gradient = new Gradient();
		public int width = 256;

		Texture2D m_texture;

		public Texture texture
		{
			get
			{
				if (!m_texture)
					build();
				return m_texture;
			}
		}

		void build()
		{
			int count = Mathf.Max(2, width);
			m_texture = new Texture2D(count, 1) { name = name, hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };

			var pixels = new Color[count];
			// The first pixel samples 0 and the last 1: with 256 pixels, pixel 51 samples 0.2.
			for (int i = 0; i < count; i++)
				pixels[i] = gradient.Evaluate(i / (count - 1f));
			m_texture.SetPixels(pixels);
			m_texture.Apply();
		}
	}
}
