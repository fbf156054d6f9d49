/*
 * Renders a bloom and lens-flare post effect from a BloomParameters set, using four materials
 * built from shaders in Manager.data.render.bloom and cached in static fields across calls. bloom
 * shrinks the source to quarter resolution, keeps only bright pixels, blurs them in repeated
 * vertical and horizontal passes, optionally adds ghost or streak flares, and blends the result
 * over the source into the destination. The parameters sit in the static param only for the length
 * of a bloom call, and BlendFlares reads them from there, so it works only inside that call.
 * Several steps set properties on the shared screenBlend and blurAndFlaresMaterial, so the order
 * of those settings matters.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public class BloomUtility 
	{			
		static Material screenBlend;
		static Material lensFlareMaterial;
		static Material blurAndFlaresMaterial;
		static Material brightPassFilterMaterial;	
	
		/// <summary>
		/// Set at the start of the four-argument bloom and cleared at its end; BlendFlares reads
		/// it.
		/// </summary>
		static BloomParameters param;	
		static bool doHdr = false;
		
		/// <summary>
		/// Set by CheckSupport on every CheckResources call; bloom turns HDR off when ARGBHalf
		/// render textures are unsupported.
		/// </summary>
		static bool supportHDRTextures;
	
		protected static bool CheckSupport (bool needDepth) 
		{		
			supportHDRTextures = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf);

			if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures) 			
			{		
				return false;			
			}						
			if (needDepth && !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth)) 			
			{		
				return false;			
			}						
			return true;
		}	
	
	
		/// <summary>
		/// Reuses m2Create when it is already built from s and s is supported; otherwise returns
		/// null for a missing or unsupported shader, or a new material flagged DontSave so it is
		/// not saved with the scene. Callers store the result back into the same field, which is
		/// how the cache works.
		/// </summary>
		protected static Material CheckShaderAndCreateMaterial (Shader s, Material m2Create) 
		{		
			if (!s) 			
			{		
				return null;			
			}						
			if (s.isSupported && m2Create && m2Create.shader == s)			
			{		
				return m2Create;			
			}	
				
			if (!s.isSupported) 
			{		
				return null;			
			} 			
			else 			
			{		
				m2Create = new Material(s);				
				m2Create.hideFlags = HideFlags.DontSave;
				
				if (m2Create)
				{	
					return m2Create;
				}
				else 
				{	
					return null;
				}
			}		
		}
			
		/// <summary>
		/// Refreshes supportHDRTextures and rebuilds or reuses the four materials from the shaders
		/// in the manager's render data; a material becomes null when its shader is missing or
		/// unsupported.
		/// </summary>
		protected static bool CheckResources ()
		{
			CheckSupport(false);
			
			RenderManagerData renderData = Manager.data.render;		
	
			screenBlend = CheckShaderAndCreateMaterial(renderData.bloom.screenBlendShader, screenBlend);
			lensFlareMaterial = CheckShaderAndCreateMaterial(renderData.bloom.lensFlareShader, lensFlareMaterial);
			blurAndFlaresMaterial = CheckShaderAndCreateMaterial(renderData.bloom.blurAndFlaresShader, blurAndFlaresMaterial);
			brightPassFilterMaterial = CheckShaderAndCreateMaterial(renderData.bloom.brightPassFilterShader, brightPassFilterMaterial);
			
			return true;
		}
		
		
		/// <summary>
		/// In-place variant: renders into a temporary texture of the source's size and format and
		/// copies it back, since the composite step samples _source as _ColorBuffer and must not
		/// also write to it.
		/// </summary>
		public static void bloom (Camera _camera, RenderTexture _source, BloomParameters _parameters)
		{
			if (!CheckResources()) 
				return;
				
			RenderTexture dest = RenderTexture.GetTemporary(_source.width, _source.height, 0, _source.format);
			bloom(_camera, _source, dest, _parameters);
			Graphics.Blit(dest, _source);
			RenderTexture.ReleaseTemporary(dest);
		}
		
		public static void bloom (Camera _camera, RenderTexture _source, RenderTexture _destination, BloomParameters _parameters)
		{
			if (!CheckResources ()) 
			{		
				Graphics.Blit (_source, _destination);			
				return;		
			}		
			param = _parameters;		
			
			// Auto picks HDR only for an ARGBHalf source on an HDR camera, On requests it and Off
			// disables it; in every mode it also needs ARGBHalf support. HDR forces the Add blend
			// and makes all intermediate targets ARGBHalf instead of the default format.
			doHdr = false;		
			if (param.hdr == BloomParameters.HDRBloomMode.Auto) 			
			{		
				doHdr = _source.format == RenderTextureFormat.ARGBHalf && _camera.hdr;			
			} 			
			else			
			{		
				doHdr = param.hdr == BloomParameters.HDRBloomMode.On;			
			}					
			doHdr = doHdr && supportHDRTextures;		
			
			BloomParameters.BloomScreenBlendMode realBlendMode = param.screenBlendMode;		
			if (doHdr)			
			{			realBlendMode = BloomParameters.BloomScreenBlendMode.Add; 			
			}									
			RenderTextureFormat rtFormat = (doHdr) ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.Default;		
	
			// Sizes use integer division: a 1920x1080 source gives 480x270 here and 960x540 for
			// the half texture; an odd width like 1001 truncates to 250.
			RenderTexture quarterRezColor = RenderTexture.GetTemporary (_source.width / 4, _source.height / 4, 0, rtFormat);	
			RenderTexture halfRezColor = RenderTexture.GetTemporary(_source.width / 2, _source.height / 2, 0, rtFormat);
			
			// Aspect ratio, used to divide horizontal offsets so blur and streaks cover the same
			// screen distance on both axes; 16:9 gives about 1.778.
			float widthOverHeight = (1.0f * _source.width) / (1.0f * _source.height);
	
				// downsample			
			if (param.quality > BloomParameters.BloomQuality.Cheap) 			
			{		
				// High quality steps down by half twice with pass 2 before pass 6 writes
				// quarterRezColor; Cheap copies to half size and lets pass 6 do the rest.
				Graphics.Blit(_source, halfRezColor, screenBlend, 2);				
				RenderTexture secondQuarterRezColor = RenderTexture.GetTemporary(_source.width / 4, _source.height / 4, 0, rtFormat);
				Graphics.Blit(halfRezColor, secondQuarterRezColor, screenBlend, 2);								
				Graphics.Blit(secondQuarterRezColor, quarterRezColor, screenBlend, 6);								
				RenderTexture.ReleaseTemporary(secondQuarterRezColor);				
			} 			
			else			
			{		
				Graphics.Blit(_source, halfRezColor);
				Graphics.Blit(halfRezColor, quarterRezColor, screenBlend, 6);	// <- quickly downsample to quarter res			
			}						
			// The half texture is no longer needed once quarterRezColor holds the downsampled
			// image.
			RenderTexture.ReleaseTemporary (halfRezColor);							
				// cut colors (thresholding)		
		
			RenderTexture secondQuarterRezColor2 = RenderTexture.GetTemporary(_source.width / 4, _source.height / 4, 0, rtFormat);
			
			// Color times float scales every channel: threshold 0.5 with white gives (0.5, 0.5,
			// 0.5, 0.5), so each channel gets its own cut-off through pass 1.
			BrightFilter(param.bloomThreshhold * param.bloomThreshholdColor, quarterRezColor, secondQuarterRezColor2);
				// blurring		
			int bloomBlurIt = Mathf.Clamp(param.bloomBlurIterations, BloomParameters.minBlurIterations, BloomParameters.maxBlurIterations);
			// Each iteration blurs vertically then horizontally, widening the spread by a quarter
			// each time: with sepBlurSpread 2.5, iteration 0 uses 2.5 and iteration 1 uses 3.125,
			// scaled by 1/512 (about 0.0049 vertically, about 0.0027 horizontally at 16:9). The
			// count is clamped to 1..10.
			for (int iter = 0; iter < bloomBlurIt; iter++) 			
			{		float spreadForPass = (1.0f + (iter * 0.25f)) * param.sepBlurSpread;	
				
				RenderTexture blur = RenderTexture.GetTemporary (_source.width / 4, _source.height / 4, 0, rtFormat);
				blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 (0.0f, spreadForPass * (1.0f / 512.0f) , 0.0f, 0.0f)); 				
				// Ping-pong: the freshly blurred texture replaces secondQuarterRezColor2 and the
				// old one is released, so that variable always holds the latest result.
				Graphics.Blit (secondQuarterRezColor2, blur, blurAndFlaresMaterial, 4);
				RenderTexture.ReleaseTemporary (secondQuarterRezColor2);
				secondQuarterRezColor2 = blur;
								
				blur = RenderTexture.GetTemporary(_source.width / 4, _source.height / 4, 0, rtFormat);
				blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 ((spreadForPass / widthOverHeight) * (1.0f / 512.0f) , 0.0f, 0.0f, 0.0f));
				Graphics.Blit (secondQuarterRezColor2, blur, blurAndFlaresMaterial, 4);
				RenderTexture.ReleaseTemporary (secondQuarterRezColor2);
				secondQuarterRezColor2 = blur;
				
				// High quality also accumulates each iteration's result in quarterRezColor: the
				// first is copied over a cleared target, later ones are blended in with pass 10.
				// MarkRestoreExpected tells Unity the existing contents are read on purpose.
				if (param.quality > BloomParameters.BloomQuality.Cheap) 				
				{				
					if (iter == 0) 					
					{		
						Graphics.SetRenderTarget (quarterRezColor);		
	            		GL.Clear (false, true, Color.black);							
						Graphics.Blit (secondQuarterRezColor2, quarterRezColor);
					} 					
					else 					
					{		
						quarterRezColor.MarkRestoreExpected();
						Graphics.Blit (secondQuarterRezColor2, quarterRezColor, screenBlend, 10);					
					}						
				}												
			}			
			// Replaces the last blur with the accumulated image through pass 6, so for High
			// quality the flares and composite work on the accumulation.
			if (param.quality > BloomParameters.BloomQuality.Cheap)
			{		Graphics.SetRenderTarget (secondQuarterRezColor2); GL.Clear (false, true, Color.black);	Graphics.Blit (quarterRezColor, secondQuarterRezColor2, screenBlend, 6);	// <- quickly downsample to quarter res		
		}
						
				// lens flares: ghosting, anamorphic or combined		
			if (param.lensflareIntensity > Mathf.Epsilon) 			
			{		
				// Flares run only when lensflareIntensity is above Mathf.Epsilon, so its default
				// of 0 leaves them off. sepRT and quarterRezColor serve as scratch targets from
				// here on.
				RenderTexture sepRT = RenderTexture.GetTemporary (_source.width / 4, _source.height / 4, 0, rtFormat);
				
				if (param.lensflareMode == BloomParameters.LensFlareStyle.Ghosting) 				
				{		// test ghosting				
					// Ghosting works on the blurred bloom: its own bright filter with one
					// threshold for all channels, an optional 1.5-texel vertical and horizontal
					// blur for High quality, an in-place vignette, then BlendFlares adds the
					// tinted result onto the bloom.
					BrightFilter(param.lensflareThreshhold, secondQuarterRezColor2, sepRT);							
					if (param.quality > BloomParameters.BloomQuality.Cheap) 						
					{												
						blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 (0.0f, 1.5f / (1.0f * quarterRezColor.height), 0.0f, 0.0f));
						
						Graphics.SetRenderTarget (quarterRezColor);
						GL.Clear (false, true, Color.black);
						Graphics.Blit (sepRT, quarterRezColor, blurAndFlaresMaterial, 4);
						blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 (1.5f / (1.0f * quarterRezColor.width), 0.0f, 0.0f, 0.0f));	
						
						Graphics.SetRenderTarget (sepRT);						
						GL.Clear (false, true, Color.black);
						Graphics.Blit (quarterRezColor, sepRT, blurAndFlaresMaterial, 4);						
					}					
					Vignette(0.975f, sepRT, sepRT);
					
					BlendFlares(sepRT, secondQuarterRezColor2);
												
				}				
				else 				
				{		
					// Streak direction from the rotation in radians: 0 gives (1, 0), a horizontal
					// streak; pi/2 gives a vertical one.
					float flareXRot = 1.0f * Mathf.Cos (param.flareRotation);
					float flareYRot = 1.0f * Mathf.Sin (param.flareRotation);
										
					// With hollyStretchWidth 2.5 at 16:9 this is 2.5 / 1.778 / 512, about 0.0027
					// per step.
					float stretchWidth = param.hollyStretchWidth * 1.0f / widthOverHeight * (1.0f / 512.0f);
					
					blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 (flareXRot, flareYRot, 0.0f, 0.0f));					
					blurAndFlaresMaterial.SetVector ("_Threshhold", new Vector4 (param.lensflareThreshhold, 1.0f, 0.0f, 0.0f));					
					Color tintColor = param.flareColorA;						
					// Tint is flareColorA scaled by its own alpha and by the intensity: the
					// default (0.4, 0.4, 0.8, 0.75) at intensity 1 becomes (0.3, 0.3, 0.6,
					// 0.5625).
					blurAndFlaresMaterial.SetVector ("_TintColor", new Vector4(tintColor.r,tintColor.g,tintColor.b,tintColor.a) * tintColor.a * param.lensflareIntensity);					
					blurAndFlaresMaterial.SetFloat ("_Saturation", param.lensFlareSaturation);
										
					// DiscardContents before each overwrite tells Unity the old contents need not
					// be kept.
					quarterRezColor.DiscardContents();
					Graphics.Blit (sepRT, quarterRezColor, blurAndFlaresMaterial, 2);
										
					sepRT.DiscardContents();
					Graphics.Blit (quarterRezColor, sepRT, blurAndFlaresMaterial, 3);
															
					blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 (flareXRot * stretchWidth, flareYRot * stretchWidth, 0,0));					
					blurAndFlaresMaterial.SetFloat ("_StretchWidth", param.hollyStretchWidth);					
					quarterRezColor.DiscardContents();
					// Three stretch passes ping-pong between the two targets with the width
					// doubling each time (x1, x2, x4), ending in quarterRezColor.
					Graphics.Blit (sepRT, quarterRezColor, blurAndFlaresMaterial, 1);

					blurAndFlaresMaterial.SetFloat ("_StretchWidth", param.hollyStretchWidth * 2);					
					sepRT.DiscardContents();
					Graphics.Blit (quarterRezColor, sepRT, blurAndFlaresMaterial, 1);					

					blurAndFlaresMaterial.SetFloat ("_StretchWidth", param.hollyStretchWidth * 4);					
					quarterRezColor.DiscardContents();
					Graphics.Blit (sepRT, quarterRezColor, blurAndFlaresMaterial, 1);					
					
					// Extra blur along the streak direction at twice the stretch step; each
					// iteration ends back in quarterRezColor, and a count of 0 skips it.
					for (int itera = 0; itera < param.hollywoodFlareBlurIterations; itera++) 						
					{												
						float spread = param.hollyStretchWidth * 2.0f / widthOverHeight * (1.0f / 512.0f);						
						
						blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 (spread * flareXRot, spread * flareYRot, 0,0));				
				
						sepRT.DiscardContents();
						Graphics.Blit (quarterRezColor, sepRT, blurAndFlaresMaterial, 4);						
						blurAndFlaresMaterial.SetVector ("_Offsets", new Vector4 (spread * flareXRot, spread *  flareYRot, 0,0));					
						
						quarterRezColor.DiscardContents();
						Graphics.Blit (sepRT, quarterRezColor, blurAndFlaresMaterial, 4);
					}									
					
					// Anamorphic adds the streaks straight onto the bloom; Combined first
					// vignettes them into sepRT and blends the four-color flares over them before
					// adding.
					if (param.lensflareMode == BloomParameters.LensFlareStyle.Anamorphic) 					
					{			
						AddTo (1.0f, quarterRezColor, secondQuarterRezColor2);	
					} 	 				
					else 					
					{	
						Vignette (1.0f, quarterRezColor, sepRT);
						BlendFlares (sepRT, quarterRezColor);
						AddTo (1.0f, quarterRezColor, secondQuarterRezColor2);					
					}													
				}				
				
				RenderTexture.ReleaseTemporary(sepRT);							
			}			
			BloomParameters.BloomScreenBlendMode realRealBlendMode = realBlendMode;			
				// screen blend bloom results to color buffer			
			screenBlend.SetFloat ("_Intensity", param.bloomIntensity);
			screenBlend.SetTexture ("_ColorBuffer", _source);									
			// High quality upsamples the bloom to half size before the final pass; both paths use
			// the blend mode's int value as the screenBlend pass.
			if (param.quality > BloomParameters.BloomQuality.Cheap)
			{		RenderTexture mixBuffer = RenderTexture.GetTemporary(_source.width / 2, _source.height / 2, 0, rtFormat);
					Graphics.Blit (secondQuarterRezColor2, mixBuffer);
					Graphics.Blit (mixBuffer, _destination, screenBlend, (int) realRealBlendMode);	
				RenderTexture.ReleaseTemporary(mixBuffer);
				
				
			} 			
			else			
			{		
				Graphics.Blit (secondQuarterRezColor2, _destination, screenBlend, (int) realRealBlendMode);			
			}		

			RenderTexture.ReleaseTemporary(quarterRezColor);
			RenderTexture.ReleaseTemporary(secondQuarterRezColor2);			
			param = null; // we're done with it		
		}
				
		/// <summary>
		/// Blends _from onto the existing contents of _to with screenBlend pass 9 at the given
		/// intensity, overwriting _Intensity until bloom sets it again for the composite.
		/// </summary>
		private static void AddTo (float _intensity, RenderTexture _from, RenderTexture _to)
		{		
			screenBlend.SetFloat ("_Intensity", _intensity);			
			_to.MarkRestoreExpected();
				
			Graphics.Blit (_from, _to, screenBlend, 9);		
		}
		
		/// <summary>
		/// Scales the four flare colors by lensflareIntensity and blends _from onto _to with
		/// lensFlareMaterial and no pass index; it reads the static param, so it only works during
		/// bloom.
		/// </summary>
		private static void BlendFlares (RenderTexture _from, RenderTexture _to)
		{		
			Color a = param.flareColorA;
			Color b = param.flareColorB;
			Color c = param.flareColorC;
			Color d = param.flareColorD;
		
			lensFlareMaterial.SetVector ("colorA", new Vector4 (a.r, a.g, a.b, a.a) * param.lensflareIntensity);			
			lensFlareMaterial.SetVector ("colorB", new Vector4 (b.r, b.g, b.b, b.a) * param.lensflareIntensity);						
			lensFlareMaterial.SetVector ("colorC", new Vector4 (c.r, c.g, c.b, c.a) * param.lensflareIntensity);			
			lensFlareMaterial.SetVector ("colorD", new Vector4 (d.r, d.g, d.b, d.a) * param.lensflareIntensity);
			_to.MarkRestoreExpected();										
			Graphics.Blit (_from, _to, lensFlareMaterial);		
		}
		
		/// <summary>
		/// Scalar threshold in all four channels with pass 0; the Color overload below uses pass 1
		/// with a per-channel threshold.
		/// </summary>
		private static void BrightFilter (float _thresh, RenderTexture _from, RenderTexture _to) 
		{
			brightPassFilterMaterial.SetVector ("_Threshhold", new Vector4 (_thresh, _thresh, _thresh, _thresh));
			Graphics.Blit (_from, _to, brightPassFilterMaterial, 0);
		}
	
		private static void BrightFilter (Color _threshColor, RenderTexture _from, RenderTexture _to) 
		{	
			brightPassFilterMaterial.SetVector ("_Threshhold", _threshColor);			
			Graphics.Blit (_from, _to, brightPassFilterMaterial, 1);		
		}
		
		/// <summary>
		/// With the manager's vignette mask, writes the masked image into _to: pass 7 in place
		/// (source passed as null), pass 3 otherwise. Without a mask a distinct target gets a plain
		/// copy over a cleared target, and an in-place call changes nothing.
		/// </summary>
		private static void Vignette (float _amount, RenderTexture _from, RenderTexture _to)
		{
			Texture2D vignetteTex = Manager.data.render.bloom.lensFlareVignetteMask;
			if (vignetteTex)
			{		
				screenBlend.SetTexture ("_ColorBuffer", vignetteTex);
				_to.MarkRestoreExpected();
			
				Graphics.Blit (
					(_from == _to) ? (Texture) null : _from, 
					_to, 
					screenBlend, 
					(_from == _to) ? 7 : 3);
			} 
			else if (_from != _to)
			{		
				Graphics.SetRenderTarget (_to);		
				GL.Clear (false, true, Color.black);
				Graphics.Blit (_from, _to);			
			}		
		}
	}
}
