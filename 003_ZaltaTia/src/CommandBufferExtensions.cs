/*
 * Extension methods on Unity's CommandBuffer that allocate temporary render targets and bind
 * textures to global shader properties. Targets can be sized from explicit values, a RenderTarget
 * or a RenderTexture. A RenderTexture is bound directly, while a Texture2D is first blitted into a
 * temporary target of its own size under the same property ID.
 */
using UnityEngine.Rendering;
using UnityEngine;

namespace ZaltaTia
{
	public static class CommandBufferExtensions
	{
		public static TemporaryRenderTargetIdentifier getTemporaryRT(this CommandBuffer _cb, int _nameID, int _width, int _height, int _depth, FilterMode _filterMode, RenderTextureFormat _format)
		{
			_cb.GetTemporaryRT(_nameID, _width, _height, _depth, _filterMode, _format);
			// Returns the property ID the target was allocated under, so callers can refer to or
			// release it through that ID.
			return _nameID;
		}

		public static TemporaryRenderTargetIdentifier getTemporaryRT(this CommandBuffer _cb, int _nameID, RenderTarget _info)
		{
			_cb.GetTemporaryRT(_nameID, _info.width, _info.height, _info.depth, _info.filterMode, _info.format);
			return _nameID;
		}

		public static TemporaryRenderTargetIdentifier getTemporaryRT(this CommandBuffer _cb, int _nameID, RenderTexture _info)
		{
			_cb.GetTemporaryRT(_nameID, _info.width, _info.height, _info.depth, _info.filterMode, _info.format);
			return _nameID;
		}

		public static void setGlobalTexture(this CommandBuffer _cb, int _nameID, Texture2D _tex)
		{
			// Depth 0 gives the copy no depth buffer, and its format comes from
			// toRenderTextureFormat.
			_cb.GetTemporaryRT(_nameID, _tex.width, _tex.height, 0, _tex.filterMode, toRenderTextureFormat(_tex.format));
			_cb.Blit(_tex, _nameID);
		}

		/// <summary>
		/// Maps every TextureFormat to ARGB32; the input format is not examined.
		/// </summary>
		static RenderTextureFormat toRenderTextureFormat (TextureFormat _format) {
			return RenderTextureFormat.ARGB32;
		}

		public static void setGlobalTexture(this CommandBuffer _cb, int _nameID, Texture _tex)
		{
			var rt = _tex as RenderTexture;
			// ReferenceEquals tests only the C# reference and bypasses Unity's overloaded null
			// check.
			if (!ReferenceEquals(rt, null))
			{
				_cb.SetGlobalTexture(_nameID, rt);
			} else {
				_cb.setGlobalTexture(_nameID, _tex as Texture2D);
			}
		}
	}
}
