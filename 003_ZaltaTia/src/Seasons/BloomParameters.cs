/*
 * Holds one serializable set of bloom and lens-flare settings and can blend two such sets into
 * itself. blend interpolates each continuous value (floats and colors) by the factor. It switches
 * each discrete value (enums and iteration counts) wholesale from the first set to the second as
 * soon as the factor leaves zero. BloomUtility reads these fields for one bloom pass and clamps
 * bloomBlurIterations to the two constants declared here.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[System.Serializable]
	public class BloomParameters
	{
		/// <summary>
		/// The numeric values double as shader pass indices: BloomUtility casts the chosen mode to
		/// int for the final screenBlend pass (0 for Screen, 1 for Add), so renumbering changes
		/// which pass runs.
		/// </summary>
		public enum BloomScreenBlendMode
		{
			Screen = 0,
			Add = 1,
		}		
    	public enum HDRBloomMode {  
    		Auto,  
    		On,  
    		Off,  
    	}
    	/// <summary>
    	/// BloomUtility tests quality with greater-than-Cheap, so High must stay numerically above
    	/// Cheap.
    	/// </summary>
    	public enum BloomQuality {  
    		Cheap = 0, 
    		High = 1,  
    	}  
		public enum LensFlareStyle
		{	
			Ghosting 	= 0,	
			Anamorphic 	= 1,	
			Combined 	= 2,	
		}
		public enum TweakMode	
		{		
			Basic 	= 0,		
			Complex = 1,	
		}
	
		public TweakMode tweakMode = 0;
		public BloomScreenBlendMode screenBlendMode = BloomScreenBlendMode.Add;
		/// <summary>
		/// 0 is Auto, under which BloomUtility uses HDR only for an ARGBHalf source on an HDR
		/// camera.
		/// </summary>
		public HDRBloomMode hdr 	= 0; 
		public float sepBlurSpread	= 2.5f;
		public BloomQuality quality	= BloomQuality.High;
		public float bloomIntensity = 0.5f;
		public float bloomThreshhold = 0.5f;
		public Color bloomThreshholdColor = Color.white;
		[Range(1, 10)]
		public int bloomBlurIterations = 2;
		
		[Range(1, 10)]
		public int hollywoodFlareBlurIterations = 2;
		public float flareRotation = 0.0f;
		public LensFlareStyle lensflareMode = LensFlareStyle.Anamorphic;
		public float hollyStretchWidth = 2.5f;	
		
		public float lensflareIntensity = 0.0f;
		public float lensflareThreshhold = 0.3f;
		public float lensFlareSaturation = 0.75f;
    	public Color flareColorA = new Color(0.4f, 0.4f, 0.8f, 0.75f);	
    	public Color flareColorB = new Color(0.4f, 0.8f, 0.8f, 0.75f);	
    	public Color flareColorC = new Color(0.8f, 0.4f, 0.8f, 0.75f);	
    	public Color flareColorD = new Color(0.8f, 0.4f, 0.0f, 0.75f); 		
		public float blurWidth = 1.0f;

        /// <summary>
        /// Bounds for the clamp BloomUtility applies to bloomBlurIterations; they match the
        /// Range(1, 10) on that field, which only limits the inspector.
        /// </summary>
        public const int minBlurIterations = 1;
        public const int maxBlurIterations = 10;

		
		/// <summary>
		/// Every field is a value type (enums, numbers, Color structs), so the shallow
		/// MemberwiseClone yields a fully independent copy.
		/// </summary>
		public BloomParameters clone()
		{
			return (BloomParameters)MemberwiseClone();
		}
				
		/// <summary>
		/// Writes into this instance; each field reads only the same field of _from and _to, so
		/// this may be one of them. Mathf.Lerp and Color.Lerp clamp the factor to 0..1: with
		/// bloomIntensity 0.5 and 1.0 and factor 0.3 the result is 0.65, while every enum and
		/// iteration count already comes from _to.
		/// </summary>
		public void blend(BloomParameters _from, BloomParameters _to, float _blendFactor)
		{
			// True only when approx reports the factor within 1e-6 of zero; it decides the source
			// of all discrete fields.
			bool f = FloatExtensions.approx(_blendFactor, 0, 1e-6f);
			
			tweakMode = f ?
				_from.tweakMode 							: _to.tweakMode;
			screenBlendMode = f ?
				_from.screenBlendMode 						: _to.screenBlendMode;			
			hdr = f ?											
				_from.hdr 									: _to.hdr; 
			sepBlurSpread = Mathf.Lerp(
				_from.sepBlurSpread, 
				_to.sepBlurSpread, 						
				_blendFactor);
			quality = f ?										
				_from.quality 								: _to.quality;
			bloomIntensity = Mathf.Lerp(
				_from.bloomIntensity, 
				_to.bloomIntensity, 						
				_blendFactor);
			bloomThreshhold = Mathf.Lerp(
				_from.bloomThreshhold, 
				_to.bloomThreshhold, 						
				_blendFactor);
			bloomThreshholdColor = Color.Lerp(
				_from.bloomThreshholdColor, 
				_to.bloomThreshholdColor, 						
				_blendFactor);
			bloomBlurIterations = f ?
				_from.bloomBlurIterations 					: _to.bloomBlurIterations;
			
			hollywoodFlareBlurIterations = f ?
				_from.hollywoodFlareBlurIterations 			: _to.hollywoodFlareBlurIterations;
			flareRotation = Mathf.Lerp(
				_from.flareRotation, 
				_to.flareRotation, 						
				_blendFactor);
			lensflareMode = f ?
				_from.lensflareMode 						: _to.lensflareMode;
			hollyStretchWidth = Mathf.Lerp(
				_from.hollyStretchWidth, 
				_to.hollyStretchWidth, 						
				_blendFactor);
			lensflareIntensity = Mathf.Lerp(
				_from.lensflareIntensity, 
				_to.lensflareIntensity, 						
				_blendFactor);
			lensflareThreshhold = Mathf.Lerp(
				_from.lensflareThreshhold, 
				_to.lensflareThreshhold, 						
				_blendFactor);
			lensFlareSaturation = Mathf.Lerp(
				_from.lensFlareSaturation, 
				_to.lensFlareSaturation, 						
				_blendFactor);
			flareColorA = Color.Lerp(
				_from.flareColorA, 
				_to.flareColorA, 						
				_blendFactor);
			flareColorB = Color.Lerp(
				_from.flareColorB, 
				_to.flareColorB, 						
				_blendFactor);
			flareColorC = Color.Lerp(
				_from.flareColorC, 
				_to.flareColorC, 						
				_blendFactor);
			flareColorD = Color.Lerp(
				_from.flareColorD, 
				_to.flareColorD, 						
				_blendFactor);
			blurWidth = Mathf.Lerp(
				_from.blurWidth, 
				_to.blurWidth, 						
				_blendFactor);			
		}		
	}
}
