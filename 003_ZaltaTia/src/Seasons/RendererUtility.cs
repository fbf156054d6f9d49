using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Sets one shader property on a renderer through its property block, keeping the others.
	/// </summary>
	public static class RendererUtility
	{
		private static MaterialPropertyBlock s_block;

		private static MaterialPropertyBlock getBlock(Renderer _renderer)
		{
			if (s_block == null)
			{
				s_block = new MaterialPropertyBlock();
			}
			_renderer.GetPropertyBlock(s_block);
			return s_block;
		}

		public static void setFloat(int _propertyId, Renderer _renderer, float _value)
		{
			var block = getBlock(_renderer);
			block.SetFloat(_propertyId, _value);
			_renderer.SetPropertyBlock(block);
		}

		public static void setInt(int _propertyId, Renderer _renderer, int _value)
		{
			var block = getBlock(_renderer);
			block.SetFloat(_propertyId, _value);
			_renderer.SetPropertyBlock(block);
		}
	}
}
