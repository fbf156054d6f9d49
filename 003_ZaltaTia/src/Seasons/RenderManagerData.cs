/*
 * One asset holds the shaders, materials and textures of the render pipeline, plus a few settings.
 * Bloom groups the bloom shaders and the vignette mask into one block.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Shaders, materials and textures the render pipeline reads from the game data.
	/// </summary>
	public abstract class RenderManagerData : BaseScriptableObject
	{
		#region Types
		/// <summary>
		/// Serializable, so the block is stored and edited inline inside the asset.
		/// </summary>
		[Serializable]
		public class Bloom
		{
			public Shader screenBlendShader;
			public Shader lensFlareShader;
			public Shader blurAndFlaresShader;
			public Shader brightPassFilterShader;
			public Texture2D lensFlareVignetteMask;
		}
		#endregion

		[Header("Settings")]
		public RenderSettingsData defaultRenderSettings;
		public ZPrepassMode zPrepassMode = ZPrepassMode.NoPass;
		public float cameraHudOrthoSize = 5f;

		[Header("Shaders")]
		public Shader maskShader;
		public Shader zPrepassShader;
		public Shader zPrepassOffsetShader;
		public Shader blurShader;
		public Shader singleSliceCopyBlurShader;
		/// <summary>
		/// The initializer gives a new asset a Bloom block whose fields start empty.
		/// </summary>
		public Bloom bloom = new Bloom();
		public bool preloadShaders;
		/// <summary>
		/// Starts as an empty array rather than null, so a loop over it runs zero times.
		/// </summary>
		public ShaderVariantCollection[] shadersToPreload = new ShaderVariantCollection[0];

		[Header("Lights")]
		public Material lightBlend;
		public Material lightAdditive;

		[Header("Season Transition")]
		public Shader seasonTransitionShader;
		public Color seasonTransitionColor = Color.white;
		public Texture seasonTransitionNoise;
		public float seasonTransitionDistortStrength;

		[Header("Textures")]
		public Texture blackTexture;
		public Texture whiteTexture;
		public Texture defaultFogRamp;
		public Texture2D defaultLut;

		[Header("Debug")]
		public Material gizmoWire;
	}
}
