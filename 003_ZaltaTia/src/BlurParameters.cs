/*
 * Holds the settings for one blur: scope, downsample level, kernel size, iteration count and
 * kernel type. It also gives a default preset and a blend between two settings. In that blend, a
 * side whose scope is None counts as no blur.
 */
using System;
using UnityEngine;

namespace ZaltaTia
{
	[Serializable]
	public struct BlurParameters
	{
		public const int minIterations = 1;
		public const int maxIterations = 4;
	
		public BlurScope scope;
		[Range(0, 5)] public int downsample;
		[UnityEngine.Serialization.FormerlySerializedAs("blurSize")]
		[Range(0f, 10f)] public float size;
		[UnityEngine.Serialization.FormerlySerializedAs("blurIterations")]
		[Range(minIterations, maxIterations)] public int iterations;
		[UnityEngine.Serialization.FormerlySerializedAs("blurType")]
		public BlurType type;
		
		int iterationsClamped => Mathf.Clamp(iterations, minIterations, maxIterations); 

		public static BlurParameters defaultParameters
		{
			get
			{
				var param = new BlurParameters();
			
				param.scope = BlurScope.PreviousSlices;
				param.downsample = 1;
				param.size = 3.0f;
				param.iterations = 2;
				param.type = BlurType.StandardGauss;

				return param;
			}
		}

		public static BlurParameters lerp(BlurParameters _from, BlurParameters _to, float _t)
		{
			var result = new BlurParameters();
		
			result.scope = _to.scope;

			var isFromOff = _from.scope == BlurScope.None;
			var isToOff = _to.scope == BlurScope.None;

			var downsample1 = isFromOff ? 0 : _from.downsample;
			var downsample2 = isToOff ? 0 : _to.downsample;

			// Downsample and iterations are not interpolated. The larger side wins, so the blend
			// keeps the stronger of the two for the whole transition. An off side counts as
			// downsample 0 and one iteration.
			result.downsample = Mathf.Max(downsample1, downsample2);

			var size1 = isFromOff ? 0 : _from.size;
			var size2 = isToOff ? 0 : _to.size;
		
			// Only size fades, so blending from None to size 4 at _t 0.5 gives 2.
			result.size = Mathf.Lerp(size1, size2, _t);

			var iter1 = isFromOff ? 1 : _from.iterationsClamped;
			var iter2 =isToOff ? 1 : _to.iterationsClamped;
		
			result.iterations = Mathf.Max(iter1, iter2);	
			
			result.type = _to.type;

			return result;
		}
	}
}
