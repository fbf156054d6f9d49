/*
 * Built-in modifiers, each tied to fixed shader properties through ShaderID constants and tagged
 * with a MaterialModifier display name and number. Each one re-implements
 * IMaterialModifier.fillBlock to write its serialized values into a MaterialPropertyBlock; paired
 * Vector2 values are merged into one vector with concat. The seasonal ones read either the current
 * `target` or an entry indexed by Season. Some have effects outside the block: the main colour is
 * also copied onto the owner's SpriteRenderer, the clamp scroll rerolls random delays on
 * deserialization, and the rebuild modifier flags a provider during filling and sends the request
 * later, in LateUpdate.
 */
#region Using Directives

	using System;
	using ZaltaTia.Seasons;
	using UnityEngine;
	using Swing;
	using Object = UnityEngine.Object;
	
#endregion

namespace ZaltaTia.MaterialModifier
{
	[DisallowMultipleComponent, MaterialModifier("Main Color", 0)]
	public abstract class MainColorMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		/// <summary>
		/// Exposes the seasonal colours directly. Unlike the ANM_ setters below, assigning here
		/// does not call requestRebuild, so the block is only refreshed by a later rebuild.
		/// </summary>
		public SeasonColors color
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Copies the unscaled seasonal colour onto the owner's sprite renderer, when there is one,
		/// and writes _Color scaled by the seasonal factor.
		/// </summary>
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			if (this.owner.spriteRenderer)
			{
				this.owner.spriteRenderer.color = this.value.target;
			}

			float factor = this.factor.target;
			// The factor colour has alpha 1, so only RGB is scaled. For example, target (1, 0.5,
			// 0.2, 0.8) with factor 0.5 gives (0.5, 0.25, 0.1, 0.8).
			_block.SetColor(ShaderID._Color, this.value.target * new Color(factor, factor, factor));
		}

		bool IMaterialModifier.isMultiSeason
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The getter reports spring's alpha only. The setter writes the same alpha to all four
		/// seasons and then requests a rebuild, so the new alpha reaches the block on the next
		/// fill.
		/// </summary>
		public float ANM_alphaColor
		{
			get
			{
				return this.value.spring.a;
			}

			set
			{
				this.value.spring.a = value;
				this.value.autumn.a = value;
				this.value.summer.a = value;
				this.value.winter.a = value;
				this.requestRebuild();
			}
		}

		/// <summary>
		/// The setter turns every season's RGB into the same grey level, combined through a() with
		/// that season's existing alpha. The getter returns spring's red channel as the
		/// representative level.
		/// </summary>
		public float ANM_allColor
		{
			get
			{
				return this.value.spring.r;
			}

			set
			{
				Color color = new Color(value, value, value);
				this.value.spring = color.a(this.value.spring.a);
				this.value.autumn = color.a(this.value.autumn.a);
				this.value.summer = color.a(this.value.summer.a);
				this.value.winter = color.a(this.value.winter.a);
				this.requestRebuild();
			}
		}

		/// <summary>
		/// The setter overwrites all four seasons with one colour, alpha included. The getter
		/// returns spring's colour.
		/// </summary>
		public Color ANM_color
		{
			get
			{
				return this.value.spring;
			}

			set
			{
				this.value.spring = value;
				this.value.autumn = value;
				this.value.summer = value;
				this.value.winter = value;
				this.requestRebuild();
			}
		}

		[Label("Main Color", "_Color"), SerializeField]
		SeasonColors value = Color.white;

		[Label("Main Color Factor", "_Color"), SerializeField]
		SeasonFloats factor = new SeasonFloats(1);
	}

	[DisallowMultipleComponent, MaterialModifier("UV Scroll", 1)]
	public abstract class UvScrollMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		public Vector2 uvScroll
		{
			get { return this.value; }
			set { this.value = value; }
		}

		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// The Vector2 is widened, so _UvScroll gets z and w set to 0.
			_block.SetVector(ShaderID._UvScroll, this.value);
		}

		[Label("UV Scroll", "_UvScroll"), SerializeField]
		Vector2 value;
	}

	[MaterialModifier("Dual UV Scroll", 2), DisallowMultipleComponent]
	public abstract class UvDualScrollMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// Both scroll speeds share the single _UvScroll vector, joined by concat with value1
			// first.
			_block.SetVector(ShaderID._UvScroll, value1.concat(value2));
		}

		[Label("UV Scroll 1", "_UvScroll"), SerializeField]
		Vector2 value1;

		[Label("UV Scroll 2", "_UvScroll"), SerializeField]
		Vector2 value2;
	}

	[MaterialModifier("UV Scroll Clamp", 3), DisallowMultipleComponent]
	public abstract class UvScrollClampMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier,
		ISerializationCallbackReceiver
	{
		/// <summary>
		/// Draws a random delay for each axis from its range. A result that approx reports as
		/// within 0.000001 of zero is replaced by 0.000001, so the shader never receives a delay of
		/// exactly zero.
		/// </summary>
		private void generateDelay()
		{
			this.delay.x = this.xDelayRange.random;
			this.delay.y = this.yDelayRange.random;

			if (this.delay.x.approx(0, 0.000001f))
			{
				this.delay.x = 0.000001f;
			}

			if (this.delay.y.approx(0, 0.000001f))
			{
				this.delay.y = 0.000001f;
			}
		}

		/// <summary>
		/// New delays are drawn every time Unity deserializes this component, so each load gets
		/// fresh random values.
		/// </summary>
		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			this.generateDelay();
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}

		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetVector(ShaderID._UvScroll, this.speed);
			_block.SetVector(ShaderID._UvScrollDelay, this.delay);
		}

		[Label("UV Scroll", "_UvScroll"), SerializeField]
		Vector2 speed;

		[Label("UV Scroll Delay X", "_UvScrollDelay"), SerializeField]
		FloatRange xDelayRange = new FloatRange(1, 2);

		[Label("UV Scroll Delay Y", "_UvScrollDelay"), SerializeField]
		FloatRange yDelayRange = new FloatRange(1, 2);

		/// <summary>
		/// The delay is not serialized, being private without SerializeField. Only generateDelay
		/// sets it.
		/// </summary>
		private Vector2 delay;
	}

	[MaterialModifier("Dual UV Scroll Clamp", 4), DisallowMultipleComponent]
	public abstract class UvDualScrollClampMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// value1 and value2 are the two scroll speeds, packed into _UvScroll; value3 and
			// value4 are their delays, packed into _UvScrollDelay. This order differs from the
			// field order shown in the inspector.
			_block.SetVector(ShaderID._UvScroll, value1.concat(value2));
			_block.SetVector(ShaderID._UvScrollDelay, value3.concat(value4));
		}

		[Label("UV Scroll 1", "_UvScroll"), SerializeField]
		Vector2 value1;

		[Label("UV Scroll Delay 1", "_UvScrollDelay"), SerializeField]
		Vector2 value3;

		[Label("UV Scroll 2", "_UvScroll"), SerializeField]
		Vector2 value2;

		[Label("UV Scroll Delay 2", "_UvScrollDelay"), SerializeField]
		Vector2 value4;
	}

	[MaterialModifier("UV Scale Translate", 5), DisallowMultipleComponent]
	public abstract class UvScaleTranslateMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// _MainTex_ST holds scale in xy and offset in zw. The default (1, 1, 0, 0) leaves UVs
			// unchanged.
			_block.SetVector(ShaderID._MainTex_ST, this.value);
		}

		[Label("UV Scale", "_MainTex_ST"), SerializeField]
		Vector4 value = new Vector4(1, 1, 0, 0);
	}

	[MaterialModifier("Main Texture", 101), DisallowMultipleComponent]
	public abstract class MainTextureMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			if (this.value)
			{
				_block.SetTexture(ShaderID._MainTex, this.value);
			}
		}

		[Label("Main Texture", "_MainTex"), SerializeField]
		Texture value;
	}

	[MaterialModifier("Front and Back Texture", 102), DisallowMultipleComponent]
	public abstract class FrontAndBackTextureMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		/// <summary>
		/// The front texture goes to _MainTex and the back texture to _RimTex. Each is written only
		/// when it is assigned.
		/// </summary>
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			if (this.front)
			{
				_block.SetTexture(ShaderID._MainTex, this.front);
			}

			if (this.back)
			{
				_block.SetTexture(ShaderID._RimTex, this.back);
			}
		}


		[Label("Front Texture", "_MainTex"), SerializeField]
		Texture front;

		[Label("Back Texture", "_RimTex"), SerializeField]
		Texture back;
	}

	[MaterialModifier("Back Texture", 103), DisallowMultipleComponent]
	public abstract class BackTextureMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			if (this.back)
			{
				_block.SetTexture(ShaderID._RimTex, this.back);
			}
		}


		[Label("Back Texture", "_RimTex"), SerializeField]
		Texture back;
	}

	[MaterialModifier("Self Illum", 104), DisallowMultipleComponent]
	public abstract class SelfIllumMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// Range(0, 1) only limits the inspector slider; the stored value is sent as it is.
			_block.SetFloat(ShaderID._SelfIllum, this.value);
		}

		[Label("Self Illum", "_SelfIllum"), Range(0, 1), SerializeField]
		float value;
	}

	[DisallowMultipleComponent, MaterialModifier("Self Fog", 105)]
	public abstract class SelfFogMaterialModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			_block.SetFloat(ShaderID._SelfFog, this.value);
		}

		[Label("Self Fog", "_SelfFog"), Range(0, 1), SerializeField]
		float value;
	}

	[DisallowMultipleComponent, MaterialModifier("Water Reflection", 106)]
	public abstract class WaterReflectionModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		/// <summary>
		/// Winter's entries always drive the ice parameter set. Every other season drives the water
		/// set.
		/// </summary>
		const Season iceSeason = Season.Winter;

		/// <summary>
		/// Because it is public and has the interface member's name, this property answers
		/// IMaterialModifier.isMultiSeason for this class.
		/// </summary>
		public bool isMultiSeason
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Writes two full parameter sets on every fill: water values from waterSeason and ice
		/// values from winter. After those come the shared transition, distortion UV scale, colour
		/// blend and soft surface values.
		/// </summary>
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// color
			Season currentSeason = Manager.seasons.season;

			// In winter, waterSeason keeps the last non-winter season it saw. For example, going
			// from summer into winter, the water set keeps using summer's values while the ice set
			// uses winter's.
			if (currentSeason != iceSeason)
			{
				this.waterSeason = currentSeason;
			}

			{
				_block.SetColor(ShaderID._WaterColor, this.color[this.waterSeason]);
				Texture tex = this.colorTex[this.waterSeason];

				if (tex)
				{
					_block.SetTexture(ShaderID._WaterColorTex, tex);
				}

				// Scroll speed and UV scale are packed into one vector, in that order.
				_block.SetVector(ShaderID._WaterColorScrollSpeedXY_ScaleXY,
					this.colorScrollSpeed[this.waterSeason].concat(this.colorScale[this.waterSeason]));

				// distortion
				tex = this.distortion[this.waterSeason];

				if (tex)
				{
					_block.SetTexture(ShaderID._WaterDistortionTex, tex);
				}

				// Distortion speed and amplitude share one vector. The two blend values below are
				// sent as Vector2, so their z and w are 0.
				_block.SetVector(ShaderID._WaterScrollSpeedXY_DistortionScaleXY,
					this.scrollSpeed[this.waterSeason].concat(this.distortionScale[this.waterSeason]));

				//blending
				_block.SetVector(ShaderID._WaterTextureAndReflectionContributionXY,
					new Vector2(this.textureContribution[this.waterSeason], this.reflectioneContribution[this.waterSeason]));
				_block.SetVector(ShaderID._WaterDarkenFactorAndLerp,
					new Vector2(this.darkenFactor[this.waterSeason], this.darkenLerp[this.waterSeason]));
			}

			// ice variant
			{
				// This set ignores the current season and always reads winter's entries.
				_block.SetColor(ShaderID._IceColor, this.color[WaterReflectionModifier.iceSeason]);
				Texture tex = this.colorTex[WaterReflectionModifier.iceSeason];

				if (tex)
				{
					_block.SetTexture(ShaderID._IceColorTex, tex);
				}

				_block.SetVector(ShaderID._IceColorScrollSpeedXY_ScaleXY,
					this.colorScrollSpeed[WaterReflectionModifier.iceSeason].concat(this.colorScale[WaterReflectionModifier.iceSeason]));

				// distortion
				tex = this.distortion[WaterReflectionModifier.iceSeason];

				if (tex)
				{
					_block.SetTexture(ShaderID._IceDistortionTex, tex);
				}

				_block.SetVector(ShaderID._IceScrollSpeedXY_DistortionScaleXY,
					this.scrollSpeed[WaterReflectionModifier.iceSeason].concat(this.distortionScale[WaterReflectionModifier.iceSeason]));

				//blending
				_block.SetVector(ShaderID._IceTextureAndReflectionContributionXY,
					new Vector2(this.textureContribution[WaterReflectionModifier.iceSeason],
					this.reflectioneContribution[WaterReflectionModifier.iceSeason]));
				_block.SetVector(ShaderID._IceDarkenFactorAndLerp,
					new Vector2(this.darkenFactor[WaterReflectionModifier.iceSeason],
					this.darkenLerp[WaterReflectionModifier.iceSeason]));
			}


			// reveal
			if (this.revealTexture)
			{
				_block.SetTexture(ShaderID._WaterToIceRevealTex, this.revealTexture);
			}
			// The reveal UV scale is sent even when no reveal texture is assigned. The distortion
			// UV scale that follows puts the water season's pair first and winter's second.
			_block.SetVector(ShaderID._WaterToIceRevealUVScale, this.revealUvScale);

			// distortion uv scale
			_block.SetVector(ShaderID._DistortionTexUvScale,
				this.distortionUvScale[this.waterSeason].concat(this.distortionUvScale[WaterReflectionModifier.iceSeason]));

			// blend
			_block.SetVector(ShaderID._ReflectionTextureColorBlend,
				new Vector2(this.colorTextureContribution[this.waterSeason], this.colorTextureContribution[WaterReflectionModifier.iceSeason]));

			// soft surface contribution
			if (this.softSurfaceTransitionTexture)
			{
				_block.SetTexture(ShaderID._SoftReflectionSurfaceTex, this.softSurfaceTransitionTexture);
			}

			// The speed follows waterSeason, but the UV scale is one value shared by all seasons.
			_block.SetVector(ShaderID._SoftReflectionSurfaceSpeedXY_ScaleXY,
				this.softSurfaceTransitionSpeed[this.waterSeason].concat(this.softSurfaceTransitionUvScale));

			// The value is inverted before sending: the default inspector value of 0.1 reaches the
			// shader as 0.9.
			_block.SetFloat(ShaderID._SoftReflectionSurfaceTexContribution, 1 - this.softSurfaceTextueContribution);
		}

		#region Fields

		[HeaderAttribute("COLOR"), SerializeField, Label("Color", "_WaterColor")]
		private SeasonColors color = new SeasonColors(Color.white);

		[Label("Color Texture", "_WaterColorTex"), SerializeField]
		private SeasonTextures colorTex;

		[Label("Color Texture Contribution", "_ReflectionTextureColorBlend"), SerializeField]
		private SeasonFloats colorTextureContribution = new SeasonFloats(0);

		[Label("Color Texture Scroll Speed", "_WaterColorScrollSpeedXY_ScaleXY"), SerializeField]
		private SeasonVector2 colorScrollSpeed;

		[Label("Color Texture UV Scale", "_WaterColorScrollSpeedXY_ScaleXY"), SerializeField]
		private SeasonVector2 colorScale = new SeasonVector2(Vector2.one);

		[HeaderAttribute("DISTORTION"), Label("Distortion Texture", "_WaterDistortionTex"), SerializeField]
		private SeasonTextures distortion;

		[Label("Distortion Texture UV Scale", "_DistortionTexUvScale"), SerializeField]
		private SeasonVector2 distortionUvScale = new SeasonVector2(Vector2.one);

		[Label("Distortion Scroll Speed", "_WaterScrollSpeedXY_DistortionScaleXY"), SerializeField]
		private SeasonVector2 scrollSpeed;

		[Label("Distortion Amplitude", "_WaterScrollSpeedXY_DistortionScaleXY"), SerializeField]
		private SeasonVector2 distortionScale = new SeasonVector2(Vector2.one);

		[HeaderAttribute("BLENDING"), Label("Additive Texture Contribution", "_WaterTextureAndReflectionContributionXY"), SerializeField]
		private SeasonFloats textureContribution = new SeasonFloats(0.6f);

		[Label("Additive Reflection Contribution", "_WaterTextureAndReflectionContributionXY"), SerializeField]
		private SeasonFloats reflectioneContribution = new SeasonFloats(0.6f);

		[Label("Darken Factor", "_WaterDarkenFactorAndLerp"), SerializeField]
		private SeasonFloats darkenFactor = new SeasonFloats(20);

		[Label("Darken Lerp", "_WaterDarkenFactorAndLerp"), SerializeField]
		private SeasonFloats darkenLerp = new SeasonFloats(0);

		[HeaderAttribute("TRANSITION"), Label("Reveal Texture", "_WaterToIceRevealTex"), SerializeField]
		private Texture revealTexture;

		[Label("Reveal UV Scale", "_WaterToIceRevealUVScale"), SerializeField]
		private Vector2 revealUvScale = Vector2.one;

		[HeaderAttribute("SOFT SURFACE TRANSITION"), Label("Transition Texture", ""), SerializeField]
		private Texture softSurfaceTransitionTexture;

		[Label("UV Scale", ""), SerializeField]
		private Vector2 softSurfaceTransitionUvScale = Vector2.one;

		[Label("Speed", ""), SerializeField]
		private SeasonVector2 softSurfaceTransitionSpeed = new SeasonVector2(Vector2.one);

		[Label("Contribution", ""), SerializeField, Range(0, 1)]
		private float softSurfaceTextueContribution = 0.1f;

		#endregion

		/// <summary>
		/// Starts at Autumn, so a first fill that happens in winter uses autumn's water values.
		/// </summary>
		private Season waterSeason = Season.Autumn;
	}

	[MaterialModifier("Copy Property", 109)]
	public abstract class CopyPropertyModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// With no modifier assigned, nothing is written. Otherwise the other modifier fills
			// this same block through its own interface implementation, so the result is exactly
			// what that modifier writes.
			if (!this.copyModifier)
			{
				return;
			}

			((IMaterialModifier)this.copyModifier).fillBlock(_block);
		}

		[Label("Modifier to Copy", ""), SerializeField]
		BaseMaterialModifier copyModifier;
	}

	[MaterialModifier("Require Provider Rebuild", 110)]
	public abstract class RequirePropertyModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		/// <summary>
		/// Only raises a flag and does not touch the block. The flag is raised only when a provider
		/// is assigned and its modifiers collection does not report containing this modifier.
		/// </summary>
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			if (!this.provider)
			{
				return;
			}

			if (this.provider.modifiers.contains(this))
			{
				return;
			}

			this.doRequestRebuild = true;
		}

		/// <summary>
		/// Runs dummy_LateUpdate first, then sends at most one rebuild request per frame, however
		/// many fills raised the flag.
		/// </summary>
		protected override void LateUpdate()
		{
			this.dummy_LateUpdate();

			if (this.doRequestRebuild)
			{
				// The flag is cleared before the request is sent, so a fill triggered by this
				// rebuild can raise it again for a later frame.
				this.doRequestRebuild = false;
				this.provider.requestRebuild();
			}
		}

		[Label("Require Provider Rebuild", ""), SerializeField]
		MaterialPropertyBlockProvider provider;

		/// <summary>
		/// Set in fillBlock and consumed in LateUpdate.
		/// </summary>
		bool doRequestRebuild = false;
	}

	[DisallowMultipleComponent, MaterialModifier("Distortion", 111)]
	public abstract class DistortionModifier : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			if (this.mainTexture)
			{
				_block.SetTexture(ShaderID._MainTex, this.mainTexture);
			}

			_block.SetVector(ShaderID._MainTex_ST, this.uvScale);
			// Only x and y carry the distortion power range (min, max); z and w are 0.
			_block.SetVector(ShaderID._DistortionParams, new Vector4(this.distortionPower.min, this.distortionPower.max));
		}

		[SerializeField, Label("Distortion Power", "_DistortionParams")]
		private FloatRange distortionPower = new FloatRange(0.01f, 0.1f);

		[SerializeField, Label("UV Scale", "_MainTex_ST")]
		private Vector4 uvScale = new Vector4(1, 1, 0, 0);

		[Label("Distortion Texture", "_MainTex"), SerializeField]
		private Texture mainTexture;
	}

	[DisallowMultipleComponent, MaterialModifier("Particle Self Illum", 104)]
	public abstract class ParticleSelfIllum : BaseKnownMaterialModifier, IMaterialModifier
	{
		void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
		{
			// The value is inverted before sending: an inspector value of 0.25 becomes 0.75 for
			// _FLStrength.
			_block.SetFloat(ShaderID._FLStrength, 1 - this.selfIllum);
		}

		[Label("Self Illum Particle", "_FLStrength"), Range(0, 1), SerializeField]
		float selfIllum;
	}
}
