/*
 * Blurs an image in three steps. Shader pass 0 copies it into a smaller temporary texture, then
 * each iteration runs two passes back and forth between two temporaries, and the final copy goes
 * to the destination. The RenderTexture overload does this at once through Graphics.Blit, while
 * the CommandBuffer overloads record the same steps into the buffer. All of them use one lazily
 * built array of four materials made from the configured blur shader.
 */
using UnityEngine;
using UnityEngine.Rendering;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	public class BlurUtility
	{
		static Material[] blurMaterials;

		static void checkMaterial()
		{
			if (blurMaterials != null) 
				return;

			blurMaterials = new Material[4];
			for (int i = 0; i < 4; i++)
				blurMaterials[i] = new Material(Seasons.Manager.data.render.blurShader){hideFlags = HideFlags.HideAndDontSave};
		}
		
		public static void blur(RenderTexture _source, RenderTexture _destination, BlurParameters _param)
		{
			checkMaterial();

			_source.filterMode = FilterMode.Bilinear;
			// Each downsample level halves the size, so 1920x1080 at downsample 1 gives 960x540.
			var renderWidth = _source.width >> _param.downsample;
			var renderHeight = _source.height >> _param.downsample;
			var rtFormat = _source.format;

			var rtMip1 = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, rtFormat);
			rtMip1.filterMode = FilterMode.Bilinear;
			var rtMip2 = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, rtFormat);
			rtMip2.filterMode = FilterMode.Bilinear;

			// The size is divided by the downsample factor, so size 3 at downsample 1 gives a step
			// of 1.5.
			var stepX = _param.size / (1 << _param.downsample);

			var mat = blurMaterials[0];
			mat.SetVector(ShaderID._Parameter, new Vector4(stepX, -stepX, 0.0f, 0.0f));
			Graphics.Blit(_source, rtMip1, mat, 0);

			// Types other than StandardGauss use passes 3 and 4 instead of 1 and 2.
			var passOffs = _param.type == BlurType.StandardGauss ? 0 : 2;

			for (var iteration = 0; iteration < _param.iterations; iteration++)
			{
				// Each iteration widens the offset by one, so from 1.5 with two iterations the
				// steps are 1.5 then 2.5.
				var step = stepX + iteration;
				
				mat.SetVector(ShaderID._Parameter, new Vector4(step, -step, 0, 0));

				Graphics.Blit(rtMip1, rtMip2, mat, 1 + passOffs);
				Graphics.Blit(rtMip2, rtMip1, mat, 2 + passOffs);
			}

			Graphics.Blit(rtMip1, _destination);

			RenderTexture.ReleaseTemporary(rtMip1);
			RenderTexture.ReleaseTemporary(rtMip2);
		}

		public static void blur(CommandBuffer _cb, RenderTarget _sourceInfo, RenderTargetIdentifier _source, 
			RenderTargetIdentifier _destination, BlurParameters _param)
			=> blur(_cb, _sourceInfo.width, _sourceInfo.height, _sourceInfo.format, _source, _destination, _param);
		
		public static void blur(CommandBuffer _cb, int _width, int _height, RenderTextureFormat _rtFormat, 
			RenderTargetIdentifier _source, RenderTargetIdentifier _destination, BlurParameters _param)
		{
			checkMaterial();

			var renderWidth = _width >> _param.downsample;
			var renderHeight = _height >> _param.downsample;

			var rtMip1 = _cb.getTemporaryRT(ShaderID._BlurRT1, renderWidth, renderHeight, 0, FilterMode.Bilinear, _rtFormat);
			var rtMip2 = _cb.getTemporaryRT(ShaderID._BlurRT2, renderWidth, renderHeight, 0, FilterMode.Bilinear, _rtFormat);

			var stepX = _param.size / (1 << _param.downsample);

			var mat = blurMaterials[0];
			mat.SetVector(ShaderID._Parameter, new Vector4(stepX, -stepX, 0.0f, 0.0f));
			_cb.Blit(_source, rtMip1, mat, 0);

			var passOffs = _param.type == BlurType.StandardGauss ? 0 : 2;

			// The count is capped at the four materials, so any iterations beyond four are not
			// recorded here.
			for (var iteration = 0; iteration < Mathf.Min(_param.iterations, blurMaterials.Length); iteration++)
			{
				var step = stepX + iteration;
				
				// Each recorded iteration needs its own material. A recorded blit reads the
				// material's values when the buffer runs, so sharing one material would give every
				// iteration the last step.
				mat = blurMaterials[iteration];
				mat.SetVector(ShaderID._Parameter, new Vector4(step, -step, 0f, 0f));
				
				_cb.Blit(rtMip1, rtMip2, mat, 1 + passOffs);
				_cb.Blit(rtMip2, rtMip1, mat, 2 + passOffs);
			}

			_cb.Blit(rtMip1, _destination);
			_cb.ReleaseTemporaryRT(rtMip1);
			_cb.ReleaseTemporaryRT(rtMip2);
		}
	}
}
