/*
 * Holds the dialog volume and the zoom range, curve and attenuation pair that emitters use to
 * scale volume by camera zoom.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class DefaultVolumes : global::ZaltaTia.BaseScriptableObject
	{
		public CameraDepthAttenuation	cameraDepthAttenuation;
		public float					dialogVolume = 1;

		[Serializable]
		public class CameraDepthAttenuation
		{
			public AnimationCurve	lerp;
			public float			nearZoom = 15;
			public float			nearAttenuation = 1;
			public float			farZoom = 25;
			public float			farAttenuation = .2f;
		}
	}
}
