/*
 * Blends render settings from zones near the camera into one current set: per-slice ambient color,
 * light attenuation and blur, plus a color-remap LUT pair, a fog pair, bloom and a list of
 * post-process effects. Zones register once. update() asks each registered zone for its blend at
 * the camera position, keeps an ordered stack of the active zones, then recomputes every blend.
 * Most blends walk the stack front to back, with each zone taking a share of the weight still left
 * and the manager's default settings taking any remainder. Results are read through the getters
 * after init() or update().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public class RenderSettingsBlender
	{
		/// <summary>
		/// One entry per RenderSliceType value, built in the constructor; the compute methods
		/// overwrite its fields on every blend.
		/// </summary>
		SliceRenderSettings[] sliceSettings;
		RenderSliceType[] sliceTypes = (RenderSliceType[])Enum.GetValues(typeof(RenderSliceType));
		/// <summary>
		/// zoneRegistered holds every zone taking part; zoneBlending holds those currently
		/// blending, and earlier entries take weight first.
		/// </summary>
		List<RenderSettingsZone> zoneRegistered = new List<RenderSettingsZone>(10);
		List<RenderSettingsZone> zoneBlending = new List<RenderSettingsZone>(10);

		public RenderSettingsBlender () {
			sliceSettings = new SliceRenderSettings[sliceTypes.Length];
			for (int i = 0; i < sliceTypes.Length; i++)
			{
				var type = sliceTypes[i];
				SliceRenderSettings settings = new SliceRenderSettings()
				{
					sliceType = type
				};
				sliceSettings[i] = settings;
			}
		}

		/// <summary>
		/// Adding a zone twice has no effect.
		/// </summary>
		public void register(RenderSettingsZone _zone) {
			if (zoneRegistered.Contains(_zone))
			{
				return;
			}
			zoneRegistered.Add(_zone);
		}

		/// <summary>
		/// Removes the zone from the active stack as well, so it stops contributing on the next
		/// blend.
		/// </summary>
		public void unregister(RenderSettingsZone _zone) {
			zoneRegistered.Remove(_zone);
			zoneBlending.Remove(_zone);
		}

		/// <summary>
		/// Each step writes its own fields and reads none of the others' results.
		/// </summary>
		void computeBlend () {
			computeAmbiantColorBlend();
			computeLightAttenuationBlend();
			computeBlurBlend();
			computeColorRemapBlend();
			computeBloomBlend();
			computeFogBlend();
			computePostProcessBlend();
		}

		/// <summary>
		/// Example: active zones A (weight 0.6) and B (0.5) both override. A gets 0.6 and leaves
		/// 0.4, B gets 0.5 × 0.4 = 0.2 and leaves 0.2, and the default color gets 0.2, so the
		/// shares sum to 1.
		/// </summary>
		void computeAmbiantColorBlend () {
			foreach (var slice in sliceTypes)
			{
				SeasonColors color = new SeasonColors();
				float complementaryWeight = 1;

				for (int i = 0; i < zoneBlending.Count; i++)
				{
					var zone = zoneBlending[i];
					if (complementaryWeight <= 0)
					{
						break;
					}
					var weight = zone.getFinalBlendWeight() * complementaryWeight;
					if (weight <= 0)
					{
						continue;
					}
					var settings = zone.renderSettings.getRenderSettings(slice);
					// A zone that does not override ambient color uses no weight, so its share
					// stays for later zones and the default.
					if (settings == null || !settings.overrideAmbiantColor)
					{
						continue;
					}
					color += settings.seasonsAmbiantColor * weight;
					complementaryWeight -= weight;
				}

				// With no active zones, the default receives the full weight of 1.
				if (complementaryWeight > 0)
				{
					var settings = Manager.render.defaultRenderSettings.getRenderSettings(slice);
					color += settings.seasonsAmbiantColor * complementaryWeight;
				}

				getSliceRenderSettings(slice).seasonsAmbiantColor = color;
			}
		}

		/// <summary>
		/// Same remaining-weight scheme as ambient color, applied to four attenuation values that
		/// share one weight per zone.
		/// </summary>
		void computeLightAttenuationBlend () {
			foreach (var slice in sliceTypes)
			{
				float attenuation = 0;
				float brightnessAttenuation = 0;
				float additiveAttenuation = 0;
				float additiveBrightnessAttenuation = 0;
				float complementaryWeight = 1;

				for (int i = 0; i < zoneBlending.Count; i++)
				{
					var zone = zoneBlending[i];
					if (complementaryWeight <= 0)
					{
						break;
					}
					var weight = zone.getFinalBlendWeight() * complementaryWeight;
					if (weight <= 0)
					{
						continue;
					}
					var settings = zone.renderSettings.getRenderSettings(slice);
					if (settings == null || !settings.globalLight)
					{
						continue;
					}
					attenuation += settings.globalLightAttenuation * weight;
					brightnessAttenuation += settings.globalLightBrightnessAttenuation * weight;
					additiveAttenuation += settings.globalAdditiveLightAttenuation * weight;
					additiveBrightnessAttenuation += settings.globalAdditiveLightBrightnessAttenuation * weight;
					complementaryWeight -= weight;
				}

				if (complementaryWeight > 0)
				{
					var settings = Manager.render.defaultRenderSettings.getRenderSettings(slice);
					attenuation += settings.globalLightAttenuation * complementaryWeight;
					brightnessAttenuation += settings.globalLightBrightnessAttenuation * complementaryWeight;
					additiveAttenuation += settings.globalAdditiveLightAttenuation * complementaryWeight;
					additiveBrightnessAttenuation += settings.globalAdditiveLightBrightnessAttenuation * complementaryWeight;
				}

				var sliceSettings = getSliceRenderSettings(slice);
				// Always set to true, because the blended values include the default's share.
				sliceSettings.globalLight = true;
				sliceSettings.globalLightAttenuation = attenuation;
				sliceSettings.globalLightBrightnessAttenuation = brightnessAttenuation;
				sliceSettings.globalAdditiveLightAttenuation = additiveAttenuation;
				sliceSettings.globalAdditiveLightBrightnessAttenuation = additiveBrightnessAttenuation;
			}
		}

		/// <summary>
		/// Blur uses only the first two active zones that override blur with a scope other than
		/// None, and takes their raw weights without the remaining-weight scaling.
		/// </summary>
		void computeBlurBlend () {
			foreach (var slice in sliceTypes)
			{
				int counter = 0;
				SliceRenderSettings s1 = null, s2 = null;
				float w1 = 0;

				for (int i = 0; i < zoneBlending.Count; i++)
				{
					var zone = zoneBlending[i];
					var weight = zone.getFinalBlendWeight();
					if (weight <= 0)
					{
						continue;
					}
					var settings = zone.renderSettings.getRenderSettings(slice);
					if (settings == null || !settings.overrideBlur || settings.blurParameters.scope == BlurScope.None)
					{
						continue;
					}
					counter++;
					if (counter == 1)
					{
						s1 = settings;
						w1 = weight;
					}
					else if (counter == 2)
					{
						s2 = settings;
					}
					if (counter == 2)
					{
						break;
					}
				}

				var sliceSettings = getSliceRenderSettings(slice);
				var defaultSettings = Manager.render.defaultRenderSettings.getRenderSettings(slice);

				switch (counter)
				{
					case 1:
						sliceSettings.overrideBlur = true;
						// One zone: a weight below 1 is passed to BlurParameters.lerp with the
						// default and the zone, so at 0.3 the zone has partial influence; at 1 or
						// more the zone's parameters are used as they are.
						sliceSettings.blurParameters = w1 < 1 ? BlurParameters.lerp(defaultSettings.blurParameters, s1.blurParameters, w1) : s1.blurParameters;
						break;
					case 2:
						sliceSettings.overrideBlur = true;
						// Two zones: the first zone's weight alone drives the lerp from the second
						// zone's parameters to the first's; the second zone's weight is not used.
						sliceSettings.blurParameters = BlurParameters.lerp(s2.blurParameters, s1.blurParameters, w1);
						break;
					default:
						sliceSettings.overrideBlur = defaultSettings.overrideBlur;
						sliceSettings.blurParameters = defaultSettings.blurParameters;
						break;
				}
			}
		}

		/// <summary>
		/// Not per slice: picks the first two active zones whose settings have a LUT, in stack
		/// order.
		/// </summary>
		void computeColorRemapBlend () {
			int counter = 0;
			RenderSettingsZone first = null, second = null;

			for (int i = 0; i < zoneBlending.Count; i++)
			{
				var zone = zoneBlending[i];
				var weight = zone.getFinalBlendWeight();
				if (weight <= 0)
				{
					continue;
				}
				if (zone.renderSettings.colorRemapLut)
				{
					counter++;
					if (counter == 1)
					{
						first = zone;
					}
					else if (counter == 2)
					{
						second = zone;
					}
				}
				if (counter == 2)
				{
					break;
				}
			}

			var defaultRenderSettings = Manager.render.defaultRenderSettings;

			switch (counter)
			{
				case 1:
					// The from side is null here and is replaced by the default LUT below, so one
					// zone blends from the default LUT toward its own.
					globalColorRemapLutTo = first.renderSettings.colorRemapLut;
					globalColorRemapLutFrom = null;
					globalColorRemapLutWeight = first.getFinalBlendWeight();
					break;
				case 2:
					globalColorRemapLutTo = first.renderSettings.colorRemapLut;
					globalColorRemapLutFrom = second.renderSettings.colorRemapLut;
					globalColorRemapLutWeight = first.getFinalBlendWeight();
					break;
				default:
					// With no zone LUT, both sides take the default settings' LUT at weight 1.
					globalColorRemapLutTo = defaultRenderSettings.colorRemapLut;
					globalColorRemapLutFrom = defaultRenderSettings.colorRemapLut;
					globalColorRemapLutWeight = 1;
					break;
			}

			// If either side has a LUT, an empty side falls back to the render data's default LUT;
			// if both are empty, both stay null.
			if (globalColorRemapLutTo || globalColorRemapLutFrom)
			{
				if (globalColorRemapLutTo == null)
				{
					globalColorRemapLutTo = Manager.data.render.defaultLut;
				}
				if (globalColorRemapLutFrom == null)
				{
					globalColorRemapLutFrom = Manager.data.render.defaultLut;
				}
			}

		}

		List<ICommandBufferPostProcess> postprocess = new List<ICommandBufferPostProcess>();

		/// <summary>
		/// Collects every enabled effect from each active zone in stack order, whatever the zone's
		/// weight; each item is cast to ICommandBufferPostProcess.
		/// </summary>
		void computePostProcessBlend () {
			this.postprocess.Clear();
			for (int i = 0; i < zoneBlending.Count; i++)
			{
				var zone = zoneBlending[i];
				if (zone.postprocess.isNullOrEmpty())
				{
					continue;
				}
				foreach (var item in zone.postprocess)
				{
					if (item == null || !item.enabled)
					{
						continue;
					}
					this.postprocess.Add((ICommandBufferPostProcess)item);
				}
			}
		}

		List<SeasonFogParameters> fogParams = new List<SeasonFogParameters>();
		List<float> fogParamsBlendFactor = new List<float>();
		SeasonFogParametersBlender fogParamBlender = SeasonFogParametersBlender.createEmpty();

		/// <summary>
		/// Collects each active zone that has fog parameters with its remaining-weight share, then
		/// appends the default with whatever is left. Only the first two entries are used: the
		/// front entry is the target and the second the source. Example: zone A at weight 0.7 gives
		/// [A, default] with shares [0.7, 0.3], so the source is the default, the target is A, and
		/// lerp = 1 − 0.3 = 0.7.
		/// </summary>
		void computeFogBlend () {
			float complementaryWeight = 1;

			fogParams.Clear();
			fogParamsBlendFactor.Clear();

			for (int i = 0; i < zoneBlending.Count; i++)
			{
				var zone = zoneBlending[i];
				var weight = zone.getFinalBlendWeight() * complementaryWeight;
				if (weight <= 0)
				{
					continue;
				}
				var settingsFogParameters = zone.renderSettings.fogParameters;
				if (settingsFogParameters == null)
				{
					continue;
				}
				complementaryWeight -= weight;
				fogParams.Add(settingsFogParameters);
				fogParamsBlendFactor.Add(weight);
			}

			if (complementaryWeight > 0)
			{
				fogParams.Add(Manager.render.defaultRenderSettings.fogParameters);
				fogParamsBlendFactor.Add(complementaryWeight);
			}

			if (fogParams.Count <= 1)
			{
				var defaultFogParameters = Manager.render.defaultRenderSettings.fogParameters;
				// A single entry, or the default when the list is empty, goes on both sides with
				// lerp 0.
				globalFogParametersFrom = fogParams.Count == 0 ? defaultFogParameters : fogParams[0];
				globalFogParametersTo = globalFogParametersFrom;
				globalFogParametersLerp = 0;
				return;
			} else {
			globalFogParametersFrom = fogParams[1];
			globalFogParametersTo = fogParams[0];
			globalFogParametersLerp = 1 - fogParamsBlendFactor[1];
			}
		}
		
		BloomParameters bloomParametersBlend = new BloomParameters();
		void computeBloomBlend () {
			var defaultBloomParameters = Manager.render.defaultRenderSettings.bloomParameters;
			// Reset to the default blended with itself, so no zone with bloom means default bloom.
			bloomParametersBlend.blend(defaultBloomParameters, defaultBloomParameters, 0);
			for (int i = 0; i < zoneBlending.Count; i++)
			{
				var zone = zoneBlending[i];
				var weight = zone.getFinalBlendWeight();
				if (weight <= 0)
				{
					continue;
				}
				var settingsBloomParameters = zone.renderSettings.bloomParameters;
				if (settingsBloomParameters == null)
				{
					continue;
				}
				// Only the first active zone with bloom parameters counts; the loop stops after
				// blending from the default toward it by that zone's weight.
				bloomParametersBlend.blend(defaultBloomParameters, settingsBloomParameters, weight);
				break;
			}
			globalBloomParameters = bloomParametersBlend;
		}

		#region Parameters

		/// <summary>
		/// Linear search over the per-type entries; the constructor creates one for every enum
		/// value.
		/// </summary>
		public SliceRenderSettings getSliceRenderSettings (RenderSliceType _sliceType) {
			for (int i = 0; i < sliceSettings.Length; i++)
			{
				var item = sliceSettings[i];
				if (item.sliceType == _sliceType)
				{
					return item;
				}
			}
			return null;
		}

		SeasonFogParameters globalFogParametersFrom;
		SeasonFogParameters globalFogParametersTo;
		float globalFogParametersLerp;

		public SeasonFogParameters fogParametersFrom { get { return globalFogParametersFrom; } }
		public SeasonFogParameters fogParametersTo { get { return globalFogParametersTo; } }
		public float fogParametersLerp { get { return globalFogParametersLerp; } }

		Texture2D globalColorRemapLutTo;
		Texture2D globalColorRemapLutFrom;
		float globalColorRemapLutWeight;

		public AmplifyParameters getColorRemapParameters() {
			return new AmplifyParameters(globalColorRemapLutFrom, globalColorRemapLutTo, globalColorRemapLutWeight);
		}

		BloomParameters globalBloomParameters;
		public BloomParameters getBloomParameters() {
			return globalBloomParameters;
		}

		public ZaltaTia.BlurParameters getBlurParameters (RenderSliceType _sliceType) {
			return getSliceRenderSettings(_sliceType).blurParameters;
		}

		/// <summary>
		/// Returns null until a fog blend has run; otherwise it selects the season's entry from the
		/// blended parameters.
		/// </summary>
		public FogParameters getFogParametersFrom (Season _season) {
			if (globalFogParametersFrom == null)
			{
				return null;
			}
			return globalFogParametersFrom[_season];
		}

		public FogParameters getFogParametersTo (Season _season) {
			if (globalFogParametersTo == null)
			{
				return null;
			}
			return globalFogParametersTo[_season];
		}
		
		public float getFogParametersLerpFactor () {
			return globalFogParametersLerp;
		}

		public List<ICommandBufferPostProcess> getPostProcess () {
			return postprocess;
		}
		#endregion

		#region External

		/// <summary>
		/// Must run before the getters are read, since the blended fields hold no values until the
		/// first blend.
		/// </summary>
		public void init () {
			computeBlend();
		}

		/// <summary>
		/// Zones whose updateBlend returns false at the camera position leave the stack; newly
		/// active zones join it, and zones already on it keep their place.
		/// </summary>
		public void update () {
			Vector2 position = Manager.camera.position;
			for (int i = 0; i < zoneRegistered.Count; i++)
			{
				var zone = zoneRegistered[i];
				var isInZoneStack = zoneBlending.Contains(zone);
				var hasBlend = zone.updateBlend(position);
				if (hasBlend)
				{
					if (!isInZoneStack) {
						int index = 0;
						// A new zone goes to the front unless the current front zone has a higher
						// blendPriority, in which case it goes second. Example: front priority 5,
						// new priority 3 gives index 1. Only the front zone is compared.
						if (zoneBlending.Count > 0 && zoneBlending[0].blendPriority > zone.blendPriority)
						{
							index = 1;
						}
						zoneBlending.Insert(index, zone);
					}
					
				} else {
					if (isInZoneStack)
					{
						zoneBlending.Remove(zone);
					}
				}
			}
			computeBlend();
		}

		#endregion

	}
}
