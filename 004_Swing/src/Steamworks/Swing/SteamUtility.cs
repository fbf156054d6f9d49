using UnityEngine;

namespace Steamworks.Swing
{
	public static class SteamUtility
	{
		/// <summary>
		/// Copies a Steam image (an avatar handle) into a new texture, or null when Steam has no
		/// image for the handle. Steam gives rows top to bottom, textures hold them bottom to top.
		/// </summary>
		public static Texture2D getImage(int _image)
		{
			uint width, height;
			if (_image <= 0 || !SteamUtils.GetImageSize(_image, out width, out height))
			{
				return null;
			}

			var rgba = new byte[width * height * 4];
			if (!SteamUtils.GetImageRGBA(_image, rgba, rgba.Length))
			{
				return null;
			}

			var pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = ((int)(height - 1 - y) * (int)width + x) * 4;
					pixels[y * width + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
				}
			}

			var texture = new Texture2D((int)width, (int)height);
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}
	}
}
