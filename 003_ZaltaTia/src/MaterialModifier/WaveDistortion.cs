/*
 * Feeds a wave-distortion shader. Each time a provider asks this modifier to fill its block, the
 * serialized wave, ramp, mask, fade, debug and time settings are written under matching shader
 * ids. Nothing is cached; the serialized values are read fresh on every fill.
 */
using ZaltaTia.Seasons;
using UnityEngine;

namespace ZaltaTia.MaterialModifier
{
    /// <summary>
    /// Defining _WaveSpeed ,_WaveSize ,_WaveStrength
    /// </summary>
    [MaterialModifier("Wave Distortion", 113)]
    [DisallowMultipleComponent]
    public abstract class WaveDistortion : BaseKnownMaterialModifier, IMaterialModifier
    {
        /// <summary>
        /// The Range attributes clamp only inspector edits. Values coming from code or serialized
        /// data reach the shader as they are.
        /// </summary>
        [Range(0, 100)]
        [SerializeField]
        [LabelAttribute("_WaveSpeed", "_WaveSpeed")]
        private float _WaveSpeed = 10;

        [SerializeField]
        [LabelAttribute("_WaveSize", "_WaveSize")]
        [Range(0, 100)]
        private float _WaveSize = 50;

        [Range(0, 1)]
        [LabelAttribute("_WaveStrength", "_WaveStrength")]
        [SerializeField]
        private float _WaveStrength = 1;

        //	---------------------------------------------------
        [SerializeField]
        [LabelAttribute("_MainTex", "_MainTex")]
        private Texture2D _MainTex;


        /// <summary>
        /// The three texture fields may stay unassigned; fillBlock substitutes a white texture for
        /// each empty one.
        /// </summary>
        [SerializeField]
        [LabelAttribute("_InfluenceRamp", "_InfluenceRamp")]
        private Texture2D _InfluenceRamp;

        [SerializeField]
        [LabelAttribute("_InfluenceRampFactor", "_InfluenceRampFactor")]
        [Range(0, 10)]
        private float _InfluenceRampFactor = 1;

        [LabelAttribute("_InfluenceRampActivation", "_InfluenceRampActivation")]
        [SerializeField]
        [Range(0, 1)]
        private float _InfluenceRampActivation = 0;

        [SerializeField]
        [LabelAttribute("_MaskRamp", "_MaskRamp")]
        private Texture2D _MaskRamp;

        [Range(0, 1)]
        [LabelAttribute("_DebugView", "_DebugView")]
        [SerializeField]
        private float _DebugView = 0;

        [Range(0, 1)]
        [LabelAttribute("_Fade", "_Fade")]
        [SerializeField]
        private float _Fade = 1;

        /// <summary>
        /// The toggle is sent as a float like the other settings. It defaults to 1, with
        /// _ManualTime at 0.
        /// </summary>
        [SerializeField]
        [LabelAttribute("_ManualTimeToggle", "_ManualTimeToggle")]
        [Range(0, 1)]
        private float _ManualTimeToggle = 1;

        [SerializeField]
        [LabelAttribute("_ManualTime", "_ManualTime")]
        private float _ManualTime = 0;

        /// <summary>
        /// Every property is written on each call, because MaterialPropertyBlockProvider clears its
        /// block before asking modifiers to fill it. A value left out here would be missing from
        /// the rebuilt block.
        /// </summary>
        void IMaterialModifier.fillBlock(MaterialPropertyBlock _block)
        {
            //	fill shader params here
            _block.SetFloat(ShaderID._WaveSpeed, _WaveSpeed);
            _block.SetFloat(ShaderID._WaveSize, _WaveSize);
            _block.SetFloat(ShaderID._WaveStrength, _WaveStrength);
            // An unassigned texture is replaced by the white texture from Manager.data, so each
            // texture slot always holds a texture. For _MainTex this also replaces the sprite
            // texture a provider may have set before the modifiers ran.
            _block.SetTexture(ShaderID._MainTex, _MainTex ? _MainTex : Manager.data.render.whiteTexture);
            _block.SetTexture(ShaderID._InfluenceRamp, _InfluenceRamp ? _InfluenceRamp : Manager.data.render.whiteTexture);
            _block.SetFloat(ShaderID._InfluenceRampFactor, _InfluenceRampFactor);
            _block.SetFloat(ShaderID._InfluenceRampActivation, _InfluenceRampActivation);
            _block.SetTexture(ShaderID._MaskRamp, _MaskRamp ? _MaskRamp : Manager.data.render.whiteTexture);
            _block.SetFloat(ShaderID._DebugView, _DebugView);
            _block.SetFloat(ShaderID._Fade, _Fade);
            _block.SetFloat(ShaderID._ManualTimeToggle, _ManualTimeToggle);
            _block.SetFloat(ShaderID._ManualTime, _ManualTime);
        }
    }

}
