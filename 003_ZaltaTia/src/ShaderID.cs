/*
 * Holds shader keyword names as string constants and turns a fixed set of shader property names
 * into integer IDs once, so rendering code can pass an int instead of a string to calls such as
 * Shader.SetGlobalTexture or CommandBuffer.SetGlobalFloat. The class has no methods and no state
 * that can change. Each int field is filled by Shader.PropertyToID during the type's static
 * initialization, which runs before any field is first read. ShaderUtility in the Seasons
 * namespace reads the mask, transition and fog IDs to publish global textures, vectors and a blend
 * float.
 */
using UnityEngine;

namespace ZaltaTia {
    /// <summary>
    /// Constantes para identificação de shader e cachear shader uniform para acelerar a execução do render.
    /// </summary>
    public static class ShaderID {

        #region SHADER STRING

        /// <summary>
        /// Keyword names stay plain const strings, not IDs, because keywords are switched by name,
        /// so nothing here is converted. A const is copied into each place that uses it when that
        /// code is built, so renaming one reaches only callers built afterwards. Each value must
        /// match the keyword as the shader spells it, case included, or no shader variant will
        /// respond to it.
        /// </summary>
        public const string curveDeformationKeyword = "SWING_CURVE_DEFORMATION";
        public const string reflectionKeyword = "SWING_REFLECTION";
        public const string reflectionSoftPassKeyword = "SWING_REFLECTION_SOFT_PASS";
        public const string reflectionOffsetKeyword = "SWING_REFLECTION_OFFSET";

        #endregion

        #region SHADER INT

        /// <summary>
        /// Every field below follows one pattern: Shader.PropertyToID maps the exact,
        /// case-sensitive property name to an int that is the same for that name throughout the
        /// running player. A material property and a global set with the same ID therefore refer to
        /// the same name. The value is valid only for the current run and is not meant to be saved.
        /// The fields are static readonly, so they are assigned once during type initialization and
        /// cannot be reassigned.
        /// </summary>
        public static readonly int _Color = Shader.PropertyToID("_Color");
        public static readonly int _StartColor = Shader.PropertyToID("_StartColor");
        public static readonly int _EndColor = Shader.PropertyToID("_EndColor");

        /// <summary>
        /// An ID is one int whatever the property's type. The same kind of ID works for colors,
        /// floats, vectors and textures, and the Set call that is chosen decides how the value is
        /// written.
        /// </summary>
        public static readonly int _NoiseColor = Shader.PropertyToID("_NoiseColor");
        public static readonly int _NoiseScaleAndOffset = Shader.PropertyToID("_NoiseScaleAndOffset");
        public static readonly int _NoiseBright = Shader.PropertyToID("_NoiseBright");

        public static readonly int _UvScroll = Shader.PropertyToID("_UvScroll");
        public static readonly int _UvScrollDelay = Shader.PropertyToID("_UvScrollDelay");

        public static readonly int _LightInfluence = Shader.PropertyToID("_LightInfluence");
        public static readonly int _LightAttenuation = Shader.PropertyToID("_LightAttenuation");

        /// <summary>
        /// A texture name followed by _ST is Unity's convention for a float4 holding tiling in xy
        /// and offset in zw. _RimTex_ST below uses the same suffix.
        /// </summary>
        public static readonly int _MainTex = Shader.PropertyToID("_MainTex");
        public static readonly int _MainTex_ST = Shader.PropertyToID("_MainTex_ST");

        public static readonly int _RimTex = Shader.PropertyToID("_RimTex");
        public static readonly int _RimTex_ST = Shader.PropertyToID("_RimTex_ST");

        public static readonly int _NoiseTex = Shader.PropertyToID("_NoiseTex");
        public static readonly int _BlendTex = Shader.PropertyToID("_BlendTex");

        public static readonly int _BackLight = Shader.PropertyToID("_BackLight");
        public static readonly int _FrontLight = Shader.PropertyToID("_FrontLight");

        public static readonly int _GroupColor = Shader.PropertyToID("_GroupColor");
        public static readonly int _CameraFar = Shader.PropertyToID("_CameraFar");

        /// <summary>
        /// ShaderUtility.setMaskBuffer chooses between these two by RenderMask.Type. Visibility
        /// writes the texture to _MaskBuffer and SeasonTransition writes it to _TransitionBuffer,
        /// both as globals. Any other type value sets neither.
        /// </summary>
        public static readonly int _MaskBuffer = Shader.PropertyToID("_MaskBuffer");
        public static readonly int _TransitionBuffer = Shader.PropertyToID("_TransitionBuffer");

        public static readonly int _WindBuffer = Shader.PropertyToID("_WindBuffer");

        /// <summary>
        /// _CameraDepthTexture is the name Unity uses for the camera depth texture global, so this
        /// ID points at the same global the engine binds.
        /// </summary>
        public static readonly int _CameraDepthTexture = Shader.PropertyToID("_CameraDepthTexture");

        /// <summary>
        /// ShaderUtility writes these as global vectors, one for each side of a fog blend. When the
        /// FogParameters passed for a side is null, that side's vector becomes Vector4.zero.
        /// Otherwise it takes that parameter's volumeInfo.
        /// </summary>
        public static readonly int _FogVolumeInfoFrom = Shader.PropertyToID("_FogVolumeInfoFrom");
        public static readonly int _FogVolumeInfoTo = Shader.PropertyToID("_FogVolumeInfoTo");
        public static readonly int _Parameter = Shader.PropertyToID("_Parameter");

        public static readonly int _BlurRT1 = Shader.PropertyToID("_BlurRT1");
        public static readonly int _BlurRT2 = Shader.PropertyToID("_BlurRT2");

        public static readonly int _GrabTexture = Shader.PropertyToID("_GrabTexture");

        public static readonly int _CurveDeformationPivot = Shader.PropertyToID("_CurveDeformationPivot");
        public static readonly int _CurveDeformationScaleX = Shader.PropertyToID("_CurveDeformationScaleX");
        public static readonly int _CurveDeformationScaleZ = Shader.PropertyToID("_CurveDeformationScaleZ");

        public static readonly int _DepthBevelTex = Shader.PropertyToID("_DepthBevelTex");
        public static readonly int _DepthBevelPower = Shader.PropertyToID("_DepthBevelPower");

        /// <summary>
        /// These are ordinary property IDs. Setting them changes culling or depth writes only where
        /// a shader declares a property of that name and uses it in its render state.
        /// </summary>
        public static readonly int _Cull = Shader.PropertyToID("_Cull");
        public static readonly int _ZWrite = Shader.PropertyToID("_ZWrite");

        public static readonly int _SwingMask = Shader.PropertyToID("_SwingMask");
        public static readonly int _Distance = Shader.PropertyToID("_Distance");
        public static readonly int _MaskTransitionDistance = Shader.PropertyToID("_MaskTransitionDistance");
        public static readonly int _MaskTransitionTile = Shader.PropertyToID("_MaskTransitionTile");
        public static readonly int _MaskTransitionUvFactor = Shader.PropertyToID("_MaskTransitionUvFactor");
        public static readonly int _AppearFactor = Shader.PropertyToID("_AppearFactor");

        /// <summary>
        /// _Reflection is a property name and is separate from the reflectionKeyword constant
        /// above. Setting this property does not enable the keyword, and enabling the keyword does
        /// not set this property.
        /// </summary>
        public static readonly int _Reflection = Shader.PropertyToID("_Reflection");
        public static readonly int _AppearLevel = Shader.PropertyToID("_AppearLevel");

        public static readonly int _ChannelMask = Shader.PropertyToID("_ChannelMask");

        public static readonly int _Power = Shader.PropertyToID("_Power");

        public static readonly int _SpeedAmplitudeOffsetXY = Shader.PropertyToID("_SpeedAmplitudeOffsetXY");
        public static readonly int _SpeedAmplitudeIdle = Shader.PropertyToID("_SpeedAmplitudeIdle");

        public static readonly int _LerpColorLerpOffset = Shader.PropertyToID("_LerpColorLerpOffset");

        public static readonly int _Brightness = Shader.PropertyToID("_Brightness");
        public static readonly int _Contrast = Shader.PropertyToID("_Contrast");

        public static readonly int _WindStrength = Shader.PropertyToID("_WindStrength");
        public static readonly int _Bounds = Shader.PropertyToID("_Bounds");

        public static readonly int _PhaseOffset = Shader.PropertyToID("_PhaseOffset");
        public static readonly int _CustomMoveDir = Shader.PropertyToID("_CustomMoveDir");

        public static readonly int _SpriteFactorLerp = Shader.PropertyToID("_SpriteFactorLerp");

        public static readonly int _BrightnessMul = Shader.PropertyToID("_BrightnessMul");
        public static readonly int _BrightnessAdd = Shader.PropertyToID("_BrightnessAdd");
        public static readonly int _BrightAttenuation = Shader.PropertyToID("_BrightAttenuation");

        /// <summary>
        /// Fog ramps come as a pair plus a factor. setFogParameters fills _FogRampFrom from the
        /// first FogParameters and _FogRampTo from the second. Each side falls back to
        /// Manager.data.render.defaultFogRamp when its parameter is null or has no textureRamp. The
        /// lerp factor is then written to _FogRampBlend unclamped, so passing 0.25 stores 0.25. The
        /// Shader and CommandBuffer overloads use the same three IDs, so whichever executes last
        /// decides the values.
        /// </summary>
        public static readonly int _FogRampFrom = Shader.PropertyToID("_FogRampFrom");
        public static readonly int _FogRampTo = Shader.PropertyToID("_FogRampTo");
        public static readonly int _FogRampBlend = Shader.PropertyToID("_FogRampBlend");

        public static readonly int _LightFactor = Shader.PropertyToID("_LightFactor");
        public static readonly int _InflateFactor = Shader.PropertyToID("_InflateFactor");
        public static readonly int _DistanceMinInflate = Shader.PropertyToID("_DistanceMinInflate");
        public static readonly int _DistanceMaxInflate = Shader.PropertyToID("_DistanceMaxInflate");
        public static readonly int _DistanceMinLight = Shader.PropertyToID("_DistanceMinLight");
        public static readonly int _DistanceMaxLight = Shader.PropertyToID("_DistanceMaxLight");

        public static readonly int _ReflectionBuffer = Shader.PropertyToID("_ReflectionBuffer");
        public static readonly int _ReflectionExtraBuffer = Shader.PropertyToID("_ReflectionExtraBuffer");

        public static readonly int _SelfIllum = Shader.PropertyToID("_SelfIllum");
        public static readonly int _SelfFog = Shader.PropertyToID("_SelfFog");

        public static readonly int _ReflectionMaxDisplayDist = Shader.PropertyToID("_ReflectionMaxDisplayDist");
        public static readonly int _ReflectionClampOffset = Shader.PropertyToID("_ReflectionClampOffset");

        public static readonly int _ReflectionPlane = Shader.PropertyToID("_ReflectionPlane");
        public static readonly int _ReflectionOffset = Shader.PropertyToID("_ReflectionOffset");
        public static readonly int _ReflectionPlaneProfileLineEquation = Shader.PropertyToID("_ReflectionPlaneProfileLineEquation");

        /// <summary>
        /// Each water name from here on has an ice counterpart with the same suffix further down.
        /// When a shader reads both sides, adding a property to only one list leaves the other side
        /// without an ID to set.
        /// </summary>
        public static readonly int _WaterToIceCursor = Shader.PropertyToID("_WaterToIceCursor");

        public static readonly int _WaterColor = Shader.PropertyToID("_WaterColor");
        public static readonly int _WaterColorTex = Shader.PropertyToID("_WaterColorTex");
        public static readonly int _WaterColorScrollSpeedXY_ScaleXY = Shader.PropertyToID("_WaterColorScrollSpeedXY_ScaleXY");

        public static readonly int _WaterDistortionTex = Shader.PropertyToID("_WaterDistortionTex");
        public static readonly int _WaterScrollSpeedXY_DistortionScaleXY = Shader.PropertyToID("_WaterScrollSpeedXY_DistortionScaleXY");

        public static readonly int _WaterTextureAndReflectionContributionXY = Shader.PropertyToID("_WaterTextureAndReflectionContributionXY");

        public static readonly int _WaterDarkenFactorAndLerp = Shader.PropertyToID("_WaterDarkenFactorAndLerp");

        public static readonly int _IceColor = Shader.PropertyToID("_IceColor");
        public static readonly int _IceColorTex = Shader.PropertyToID("_IceColorTex");
        public static readonly int _IceColorScrollSpeedXY_ScaleXY = Shader.PropertyToID("_IceColorScrollSpeedXY_ScaleXY");

        public static readonly int _IceDistortionTex = Shader.PropertyToID("_IceDistortionTex");
        public static readonly int _IceScrollSpeedXY_DistortionScaleXY = Shader.PropertyToID("_IceScrollSpeedXY_DistortionScaleXY");

        public static readonly int _IceTextureAndReflectionContributionXY = Shader.PropertyToID("_IceTextureAndReflectionContributionXY");

        public static readonly int _IceDarkenFactorAndLerp = Shader.PropertyToID("_IceDarkenFactorAndLerp");

        public static readonly int _WaterToIceRevealTex = Shader.PropertyToID("_WaterToIceRevealTex");
        public static readonly int _WaterToIceRevealUVScale = Shader.PropertyToID("_WaterToIceRevealUVScale");

        public static readonly int _DistortionTexUvScale = Shader.PropertyToID("_DistortionTexUvScale");
        public static readonly int _ReflectionTextureColorBlend = Shader.PropertyToID("_ReflectionTextureColorBlend");

        public static readonly int _SoftReflectionSurfaceTex = Shader.PropertyToID("_SoftReflectionSurfaceTex");
        public static readonly int _SoftReflectionSurfaceSpeedXY_ScaleXY = Shader.PropertyToID("_SoftReflectionSurfaceSpeedXY_ScaleXY");
        public static readonly int _SoftReflectionSurfaceTexContribution = Shader.PropertyToID("_SoftReflectionSurfaceTexContribution");

        public static readonly int _RevealPos3Radius = Shader.PropertyToID("_RevealPos3Radius");
        public static readonly int _RevealMinMaxAlphaScaleZ = Shader.PropertyToID("_RevealMinMaxAlphaScaleZ");

        public static readonly int _DomeParams = Shader.PropertyToID("_DomeParams");

        public static readonly int _DistortionParams = Shader.PropertyToID("_DistortionParams");

        public static readonly int _FLStrength = Shader.PropertyToID("_FLStrength");

        public static readonly int _TransitionLength = Shader.PropertyToID("_TransitionLength");

        public static readonly int _TransitionDistance = Shader.PropertyToID("_TransitionDistance");

        public static readonly int _CorruptBrightness = Shader.PropertyToID("_CorruptBrightness");
        public static readonly int _UncorruptBrightness = Shader.PropertyToID("_UncorruptBrightness");
        public static readonly int _FullDistance = Shader.PropertyToID("_FullDistance");
        public static readonly int _PropagationOrderLerp = Shader.PropertyToID("_PropagationOrderLerp");

        public static readonly int _WaveSpeed = Shader.PropertyToID("_WaveSpeed");
        public static readonly int _WaveSize = Shader.PropertyToID("_WaveSize");
        public static readonly int _WaveStrength = Shader.PropertyToID("_WaveStrength");

        public static readonly int _InfluenceRamp = Shader.PropertyToID("_InfluenceRamp");
        public static readonly int _InfluenceRampFactor = Shader.PropertyToID("_InfluenceRampFactor");
        public static readonly int _InfluenceRampActivation = Shader.PropertyToID("_InfluenceRampActivation");

        public static readonly int _MaskRamp = Shader.PropertyToID("_MaskRamp");

        public static readonly int _DebugView = Shader.PropertyToID("_DebugView");

        public static readonly int _Fade = Shader.PropertyToID("_Fade");

        /// <summary>
        /// These are ordinary custom properties. Nothing in this class links them to the engine
        /// time uniforms declared below.
        /// </summary>
        public static readonly int _ManualTimeToggle = Shader.PropertyToID("_ManualTimeToggle");
        public static readonly int _ManualTime = Shader.PropertyToID("_ManualTime");

        public static readonly int _FloatingMoveDescX = Shader.PropertyToID("_FloatingMoveDescX");
        public static readonly int _FloatingMoveDescY = Shader.PropertyToID("_FloatingMoveDescY");
        public static readonly int _FloatingMoveDescRZ = Shader.PropertyToID("_FloatingMoveDescRZ");
        public static readonly int _FloatingMovePhase = Shader.PropertyToID("_FloatingMovePhase");

        /// <summary>
        /// _Time, _SinTime, _CosTime and unity_DeltaTime are the names of Unity's built-in time
        /// uniforms, which the engine fills on its own. _UnscaledTime is not one of Unity's
        /// standard time uniforms, so it holds only what this project writes to it.
        /// </summary>
        public static readonly int _Time = Shader.PropertyToID("_Time");
        public static readonly int _SinTime = Shader.PropertyToID("_SinTime");
        public static readonly int _CosTime = Shader.PropertyToID("_CosTime");
        /// <summary>
        /// The field keeps the shader's exact spelling, with no leading underscore, because
        /// PropertyToID must receive the name exactly as the shader declares it. Any other spelling
        /// would produce an ID for a different, unused name.
        /// </summary>
        public static readonly int unity_DeltaTime = Shader.PropertyToID("unity_DeltaTime");
        public static readonly int _UnscaledTime = Shader.PropertyToID("_UnscaledTime");

        #endregion

    }
}
