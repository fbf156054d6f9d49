/*
 * Serializable fog settings: a ramp texture, taken from the gradient when one is assigned, and
 * near, far and alpha values packed into a Vector4 by volumeInfo.
 */
using UnityEngine;
using Swing;
using System;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Project/Classes/Projectors/Fog/FogParameters.cs
	/// </summary>
	[Serializable]
	public class FogParameters
	{
		#region ATTRIBUTES
		[SerializeField]
		Texture ramp;
		public GradientTexture gradientRamp;
		[RangeAttribute(0, 1)]
		public float alphaFactor = 1;
		public float near = 10;
		public float far = 100;
		
		#endregion

		public Texture textureRamp{get{return gradientRamp? gradientRamp.texture : ramp;}}

		public Vector4 volumeInfo{
			get{
				// invFar is 0 when near is not below far. For example, near 10 and far 100 give
				// (10, 0.01, alphaFactor, 0).
				float invFar = near < far? 1f/far : 0f;
				return new Vector4(near,invFar, alphaFactor,0);
			}
		}
		internal void validate()
		{
			// Copies the gradient's texture into the serialized ramp, so the fallback field
			// matches the gradient.
			if (gradientRamp)
			{
				ramp = gradientRamp.texture;
			}
		}
	}
}
