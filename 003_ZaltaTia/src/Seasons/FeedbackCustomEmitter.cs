/*
 * Supplies pooled point-shaped emitters for feedback that has no emitter of its own.
 * getCustomEmitter reuses a pooled instance or builds a new GameObject, then parents it under the
 * feedback player at the context position; releaseCustomEmitter unparents it and returns it to the
 * pool. Each instance owns default audio and visual data and a point shape, so its volume and
 * panning depend only on the distance to the chosen microphone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
	public class FeedbackCustomEmitterContext
	{
		public FeedbackPlayer feedbackPlayer;
		public Vector3 position;
	}

	public abstract class FeedbackCustomEmitter : BaseMonoBehaviour, IFeedbackShapeEmitter
	{
		private const string feedbackCustomEmitter = "feedback custom emitter";

		public static IFeedbackShapeEmitter getCustomEmitter(FeedbackCustomEmitterContext _context)
		{
			FeedbackCustomEmitter emitter;

			if (pool.Count > 0)
			{
				emitter = pool.Pop();
			}
			else
			{
				var go = new GameObject(feedbackCustomEmitter);
				var tr = go.AddComponent<RectTransform>();
				tr.localScale = Vector3.one;

				// The concrete component comes from the global namespace, because this class is
				// abstract.
				emitter = go.addComponent<global::FeedbackCustomEmitter>();
			}

			var emitterTransform = emitter.gameObject.transform;

			// Parenting keeps local values, so the world position is set afterwards.
			emitterTransform.SetParent(_context.feedbackPlayer.transform, false);
			emitterTransform.position = _context.position;

			return emitter;
		}

		public static void releaseCustomEmitter(IFeedbackShapeEmitter _customEmitter)
		{
			// Emitters that are not custom never enter the pool.
			if (!_customEmitter.isCustomEmitter)
			{
				return ;
			}

			var feedbackEmitter = (FeedbackCustomEmitter)_customEmitter;
			// Skipping an instance that is already pooled keeps one emitter from being handed out
			// twice.
			if (pool.Contains(feedbackEmitter))
			{
				return ;
			}

			// The GameObject is only unparented here, not deactivated or destroyed.
			feedbackEmitter.transform.parent = null;
			pool.Push(feedbackEmitter);
		}

		private static readonly Stack<FeedbackCustomEmitter> pool = new Stack<FeedbackCustomEmitter>();

		private FeedbackShapeEmitter.VisualData visual;
		private FeedbackShapeEmitter.AudioData audio;
		private FeedbackShapeEmitterData shapeData;

		protected override void Awake()
		{
			dummy_Awake();

			visual = new FeedbackShapeEmitter.VisualData();
			audio = new FeedbackShapeEmitter.AudioData();
			// Default AudioData means the Camera microphone type, Max blending, panning on and a
			// volume distance of 17.
			shapeData = new FeedbackShapeEmitterDataPoint();
			shapeData.init(this);
		}

		bool IFeedbackShapeEmitter.defaultEmitter { get { return true; } }

		bool IFeedbackShapeEmitter.matchTag(FeedbackEmitterTag _tag)
		{
			return false;
		}

		float IFeedbackShapeEmitter.speed { get { return 0f; } set {} }

		Transform IFeedbackShapeEmitter.transform { get { return transform; } }

        FeedbackShapeEmitter.AudioData IFeedbackShapeEmitter.audio { get { return audio;} }

        FeedbackShapeEmitter.VisualData IFeedbackShapeEmitter.visual {get { return visual;} }

		float IFeedbackShapeEmitter.evaluateAttenuationMultiplier()
		{
			var microphone = Manager.audio.getMicrophone(audio.microphoneType);
			if (microphone == null)
			{
				return 0f;
			}

			var microphonePos3 = microphone.getPosition();

			float cameraDepthAttenuation = 1f;
			// Uses the same zoom-based depth factor as the shape emitter but applies no
			// attenuation of its own, so the result is the curve value times maxVolumeRange times
			// the depth factor.
			if(microphone.type == AudioMicrophone.Type.Camera && audio.useDepthAttenuation)
			{
				var att = Manager.audio.defaultVolumes.cameraDepthAttenuation;
				
				float zoom = Manager.camera.currentRect.height;
				float lerp = att.lerp.Evaluate(Math2d.inverseLerpClamped(att.nearZoom, att.farZoom, zoom));
				cameraDepthAttenuation = Mathf.Lerp(att.nearAttenuation, att.farAttenuation, lerp);
			}

			return shapeData.evaluateAttenuationMultiplier(microphonePos3) * audio.maxVolumeRange * 1f * cameraDepthAttenuation;
		}

		float IFeedbackShapeEmitter.evaluatePanning()
		{
			if (!audio.usePanner)
			{
				return 0f;
			}

			var microphone = Manager.audio.getMicrophone(audio.microphoneType);
			if (microphone == null)
			{
				return 0f;
			}

			var microphonePos = microphone.getPosition();

			return shapeData.evaluatePanning(microphonePos);
		}

		bool IFeedbackShapeEmitter.muted { get { return false; } }

		Rect IFeedbackShapeEmitter.evaluateBoundingRect()
		{
			// A 1 by 1 rect whose corner sits at the emitter's position.
			return new Rect((Vector2)transform.position, new Vector2(1, 1));
		}

		FeedbackShapeEmitterData.Type IFeedbackShapeEmitter.shape
		{
			get { return FeedbackShapeEmitterData.Type.Point; }
		}


		bool IFeedbackShapeEmitter.isCustomEmitter { get { return true; } }

		BaseMonoBehaviour IFeedbackShapeEmitter.userData
		{
			get { return null; }
		}
	}
}
