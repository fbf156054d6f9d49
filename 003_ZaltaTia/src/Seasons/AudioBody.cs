/*
 * Drives one audio-node set whose volume and panning follow a group of shape emitters rather than
 * one position. play starts a new instance and keeps its handle, and stop or destroy ends every
 * kept handle. The manager calls back through IAudioAttenuationSource, and both callbacks share
 * one per-frame computation that blends emitter volumes, averages panning and applies the season
 * mask. After detach, the last computed values are kept.
 */
using UnityEngine;
using Engine = ZaltaTia.Seasons;
using UnityEngine.Audio;
using System.Collections.Generic;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public class AudioBody : IAudioAttenuationSource
	{

		public float attenuation { get { return m_attenuation; } set { m_attenuation = value; } }
		private float m_attenuation = 1;

		private readonly List<AudioManager.AudioNodesHandler>		handlers = new List<AudioManager.AudioNodesHandler>();
		private readonly AudioNodes									audioNodes;
		private readonly IFeedbackShapeEmitterContainer				emitters;
		private readonly SeasonMask									seasonMask;
		private readonly FeedbackPlayMode							playMode;

		private bool detached;
		private float panning;
		private float volumeMultiplier;
		private int computeAttenuationFrame;

		public AudioBody(AudioNodes _audioNodes, IFeedbackShapeEmitterContainer _emitters, SeasonMask _seasonMask, FeedbackPlayMode _playMode)
		{
			audioNodes			= _audioNodes;
			emitters			= _emitters;
			seasonMask			= _seasonMask;
			playMode = _playMode;
		}

		public void play()
		{
			var mixerGroup = Engine.Manager.audio.mixer.getMixer(audioNodes.mixerType);
			handlers.Add(Engine.Manager.audio.play(audioNodes, false, this, mixerGroup));
		}

		public void stop(bool _instant)
		{
			foreach (var handler in handlers)
			{
				// A foreach variable can't be passed by ref, so a copy goes to stop, and the list
				// is cleared afterwards.
				AudioManager.AudioNodesHandler handlerCopy = handler;
				Engine.Manager.audio.stop(ref handlerCopy, false, _instant);
			}

			handlers.Clear();
		}

		public void detach()
		{
			detached = true;
			stop(false);
		}

		public bool isPlaying()
		{
			foreach (var handler in handlers)
			{
				if (Engine.Manager.audio.isPlaying(handler))
				{
					return true;
				}
			}

			return false;
		}

		public void destroy()
		{
			stop(true);
		}

		// IAudioAttenuationSource
		bool IAudioAttenuationSource.IsAttenuationSourceDirty()
		{
			return true;
		}

		float IAudioAttenuationSource.EvalutateDistance(AudioNode _node)
		{
			return 0;
		}

		float IAudioAttenuationSource.EvaluateAttenuationMultiplier(AudioNode _node)
		{
			computeAttenuation();
			return volumeMultiplier;
		}

		float IAudioAttenuationSource.EvaluatePanning(AudioNode _node)
		{
			computeAttenuation();
			return panning;
		}

		private void computeAttenuation()
		{
			// Both callbacks call this, so the work runs once per frame and the second caller
			// reuses the cached values.
			if (Time.frameCount <= computeAttenuationFrame)
			{
				return;
			}

			if (detached)
			{
				return;
			}

			computeAttenuationFrame = Time.frameCount;

			float pan = 0;
			int panCounter = 0;
			float volumeAddition = 0;
			float volumeMinus = 0;
			for (int i = 0; i < emitters.count; ++i)
			{
				var emitter = emitters.emitter(i);
				// Unity's object check skips emitters that are null or destroyed.
				if (!(UnityEngine.Object)emitter)
				{
					continue;
				}

				if (emitter.muted)
				{
					continue;
				}

				float volume = emitter.evaluateAttenuationMultiplier();
				if (emitter.audio.blendMode == FeedbackShapeEmitter.AudioData.BlendingMode.Minus)
				{
					// Minus emitters skip the zero-volume check and only fade the total later.
					volumeMinus += volume;
					continue;
				}

				if (volume <= 0)
				{
					continue;
				}

				if (emitter.audio.blendMode == FeedbackShapeEmitter.AudioData.BlendingMode.Max)
				{
					volumeAddition = Mathf.Max(volume, volumeAddition);
				}
				else if (emitter.audio.blendMode == FeedbackShapeEmitter.AudioData.BlendingMode.Add)
				{
					volumeAddition += volume;
				}

				if (emitter.audio.usePanner)
				{
					pan += emitter.evaluatePanning();
					panCounter++;
				}
			}

			// Minus fades toward silence: a total of 0.8 with minus 0.5 gives 0.4, and a minus of
			// 1 or more gives 0 because Lerp clamps its factor.
			volumeAddition = Mathf.Lerp(volumeAddition, 0, volumeMinus);

			// Averages only over emitters that use the panner, e.g. 0.4 and -0.2 give 0.1; with
			// none, the divisor is 1 and panning is 0.
			panning = pan / Mathf.Max(panCounter, 1);
			volumeMultiplier = Mathf.Clamp(volumeAddition, 0, volumeAddition) * attenuation * seasonVolumeMultiplier();
		}

		private float seasonVolumeMultiplier()
		{
			// Only ConditionUnmatchedSilent depends on seasons; any other mode plays at full
			// volume.
			if (playMode != FeedbackPlayMode.ConditionUnmatchedSilent)
			{
				return 1;
			}

			if (!Engine.Manager.seasons.isTransitioning)
			{
				var enabled = seasonMask.hasFlag(Manager.seasons.season);
				return enabled ? 1 : 0;
			}

			var enabledFrom = seasonMask.hasFlag(Manager.seasons.from) ? 1f : 0;
			var enabledTo = seasonMask.hasFlag(Manager.seasons.to) ? 1f : 0;
			// During a transition the mask result crossfades: in the from season but not the to
			// season, at lerp 0.25, gives 0.75.
			return Mathf.Lerp(enabledFrom, enabledTo, Engine.Manager.seasons.lerp);
		}
	}
}
