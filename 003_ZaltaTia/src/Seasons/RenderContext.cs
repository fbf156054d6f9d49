/*
 * Holds the command buffer and per-pass state that drawing code shares, and records draw calls
 * into that buffer. When a z-prepass helper is set, each draw uses the material the helper returns
 * in place of the given one.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaltaTia.Seasons
{
	public class RenderContext
	{
		public CommandBuffer cb;
		public RenderPass pass;
		public RenderTargetIdentifier currentRT;
		public ZPrepassHelper zPrepass;

		public void render (Renderer _renderer)
		{
			render(_renderer, _renderer.sharedMaterial);
		}

		public void render (Renderer _renderer, Material _material)
		{
			if (zPrepass != null)
			{
				_material = zPrepass.getMaterial(_material);
			}
			cb.DrawRenderer(_renderer, _material);
		}

		public void render (Mesh _mesh, Transform _transform, Material _material, MaterialPropertyBlock _block = null, int _subMeshIndex = 0)
		{
			if (zPrepass != null)
			{
				_material = zPrepass.getMaterial(_material);
			}
			// Shader pass -1 draws every pass of the material; submeshes other than _subMeshIndex
			// are not drawn.
			cb.DrawMesh(_mesh, _transform.localToWorldMatrix, _material, _subMeshIndex, -1, _block);
		}
	}
	
}
