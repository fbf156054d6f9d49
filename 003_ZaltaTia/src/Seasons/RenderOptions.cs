/*
 * Global rendering switches: compile-time constants for feature toggles, debug views, frame rate
 * and the camera event that command buffers attach to, plus two mutable flags for vsync and
 * frame-rate capping. Because most fields are const, their values are built into the code that
 * reads them, so changing one needs that code recompiled. shouldDrawSlice returns true for every
 * slice.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaltaTia.Seasons
{
	public static class RenderOptions
	{
		public const int defaultFrameRate = 60;
		public static bool vSync = true;
		public static bool capFrameRate = true;
		public const int targetFrameRate = 60;
		public const bool allowHDR = true;
		public const bool allowBlur = true;
		public const bool allowFog = true;
		public const bool allowDistortion = true;
		public const bool allowBloom = true;
		public const bool allowColorRemap = true;
		public const bool allowHalo = true;
		public const bool showTransitionRT = false;
		public const CameraEvent commandBufferEvent = CameraEvent.AfterForwardAlpha;
		public const bool commandBufferImmediate = true;
		public const bool useSliceDebugShader = false;
		public const bool shouldDrawFrontLights = true;
		public const bool shouldDrawBackLights = true;
		public const bool debugFrontLightBuffer = false;
		public const bool debugBackLightBuffer = false;
		public const bool debugLightBuffers = false;
		public static bool shouldDrawSlice(RenderSlice _slice)
		{
			return true;
		}
		public const bool puppetGpuSkinning = false;

	}
}
