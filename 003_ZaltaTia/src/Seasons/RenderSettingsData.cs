/*
 * Stores per-slice and global render settings as serialized Unity data. Each slice entry carries
 * its own ambient colour, light attenuation factors and blur parameters. getRenderSettings finds a
 * slice's entry by its type. The bloom and fog properties return null unless their toggle is set,
 * while the colour remap texture is returned without any toggle.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Swing;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// One entry per render slice, matched on sliceType by RenderSettingsData.getRenderSettings.
    /// </summary>
    [Serializable]
    public class SliceRenderSettings
    {
        public RenderSliceType sliceType;
        public bool globalLight;
        public bool overrideAmbiantColor = true;

        [DependsOn("overrideAmbiantColor")]
        public SeasonColors seasonsAmbiantColor = Color.grey;

        [DependsOn("globalLight")]
        public float globalLightAttenuation = 1;

        [DependsOn("globalLight")]
        public float globalAdditiveLightAttenuation = 1;

        [DependsOn("globalLight")]
        public float globalLightBrightnessAttenuation = 1;

        [DependsOn("globalLight")]
        public float globalAdditiveLightBrightnessAttenuation = 1;

        /// <summary>
        /// FormerlySerializedAs lets values saved under "blurParameter" load into this renamed
        /// field.
        /// </summary>
        [DependsOn("overrideBlur")]
        [FormerlySerializedAs("blurParameter")]
        public BlurParameters blurParameters = BlurParameters.defaultParameters;
        public bool overrideBlur;

        /// <summary>
        /// Picks between two stored factors by the flag: false returns globalLightAttenuation, true
        /// returns globalAdditiveLightAttenuation.
        /// </summary>
        public float getGlobalLightAttenuation(bool _additive)
        {
            if (!_additive)
                return globalLightAttenuation;
            else return globalAdditiveLightAttenuation;
        }
        /// <summary>
        /// Same selection as getGlobalLightAttenuation, applied to the brightness factors.
        /// </summary>
        public float getGlobalLightBrightnessAttenuation(bool _additive)
        {
            if (!_additive)
                return globalLightBrightnessAttenuation;
            else return globalAdditiveLightBrightnessAttenuation;
        }

        public override string ToString()
        {
            return sliceType.ToString().splitCamelCase();
        }
    }

    public abstract class RenderSettingsData : BaseScriptableObject

    {
        /// <summary>
        /// Existing assets saved under the field name "settings" still load into this array.
        /// </summary>
        [FormerlySerializedAs("settings")]
        [Header("Per Layer Render Settings")]
        [SerializeField, CustomLabel(false)]
        protected SliceRenderSettings[] sliceSettings;

        [SerializeField, Header("Global Color Remap")]
        protected Texture2D globalColorRemapLut;

        [Header("Global Bloom")]
        [SerializeField]
        protected bool overrideGlobalBloom;
        [DependsOn("overrideGlobalBloom")]
        [BloomParameters][SerializeField]
        protected BloomParameters globalBloomParameters;

        [SerializeField, Header("Global Fog")]
        protected bool useGlobalFog;
        [SerializeField]
        [DependsOn("useGlobalFog")]
        protected SeasonFogParameters globalFogParameters;


        //Methods
        public SliceRenderSettings getRenderSettings(RenderSliceType _sliceType)
        {
            // Linear scan that returns the first entry with a matching type, so a later duplicate
            // is never reached; returns null when no entry matches.
            foreach(SliceRenderSettings settings in sliceSettings)
                if (settings.sliceType == _sliceType)
                    return settings;
            return null;
        }

        //Properties

        public BloomParameters bloomParameters
        {
            get
            {
                // Null means bloom is not overridden, even when globalBloomParameters holds data.
                if (!overrideGlobalBloom)
                    return null;
                else return globalBloomParameters;
            }
        }

        public Texture2D colorRemapLut
        {
            get
            {
                return globalColorRemapLut;
            }
        }

        public SeasonFogParameters fogParameters
        {
            get
            {
                // Null when global fog is off, whatever globalFogParameters contains.
                if (!useGlobalFog)
                    return null;
                else return globalFogParameters;
            }
        }
    }
}
