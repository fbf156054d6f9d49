/*
 * Places sound sources in 2D by shape and turns the microphone's position into a volume multiplier
 * and a pan value. FeedbackShapeEmitter holds audio and visual settings and picks a shape object
 * from its shape type; the shape object measures the distance to the microphone and samples the
 * manager's volume and panning curves for that microphone type. Rect, circle and spline shapes
 * reduce to the point rule by shifting the query point, while the base, global and mesh shapes
 * give full volume and centred panning. The emitter then scales the shape's volume by its own
 * range, its attenuation and a camera zoom factor.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Swing;

namespace ZaltaTia.Seasons
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class FeedbackShapeEmitter : BaseMonoBehaviour, IFeedbackShapeEmitter
	{
		public const float MaxPanDist = 13.45475f;
		public const float MaxVolumeDist = 16.87367f;

		public FeedbackShapeEmitter.AudioData audio = new FeedbackShapeEmitter.AudioData();
		public FeedbackShapeEmitter.VisualData visual = new FeedbackShapeEmitter.VisualData();

		public FeedbackShapeEmitterData.Type shape;
		public FeedbackShapeEmitterData shapeData
		{
			get
			{
				// Built on first access if still missing, so the shape can be used even before
				// Awake has run.
				if (m_shapeData == null)
				{
					m_shapeData = FeedbackShapeEmitterData.create(gameObject, shape);
					m_shapeData.init(this);
				}
				return m_shapeData;
			}

			private set
			{
				m_shapeData = value;
			}
		}
		private FeedbackShapeEmitterData m_shapeData;
		
		public BaseMonoBehaviour userData;
		public FeedbackEmitterTag tag;
		public bool defaultEmitter;

		/// <summary>
		/// Muted when the component is disabled or its own GameObject is inactive; a muted emitter
		/// gives 0 volume and 0 panning.
		/// </summary>
		public bool muted { get { return !enabled || !gameObject.activeSelf; } }

		public float speed { get; private set; }

		public float attenuation { get { return m_attenuation; } set { m_attenuation = value; } }
		private float m_attenuation = 1;


		//---
		void init()
		{
			// Replaces any shape the getter built earlier, using the current shape type.
			shapeData = FeedbackShapeEmitterData.create(gameObject, shape);
			shapeData.init(this);
		}

		protected override void Awake()
		{
			dummy_Awake();

			init();
		}

		protected override void Start()
		{
			dummy_Start();

			if (visual.handleSpeed)
			{
				StartCoroutine(computeSpeed());
			}

			// Both coroutines start only if their flag or anchor is set at Start; setting them
			// later starts nothing.
			if (visual.anchor)
			{
				StartCoroutine(followAnchor());
			}
		}

		IEnumerator followAnchor()
		{
			// Unity's object check ends the loop once the anchor is destroyed or cleared.
			while (visual.anchor)
			{
				transform.position = visual.anchor.position;

				if (!visual.fixedRotation)
				{
					transform.eulerAngles = visual.anchor.eulerAngles;
				}
				yield return Wait.forNextFrame;
			}

		}

		IEnumerator computeSpeed()
		{
			speed = 0;

			Vector2 pos = transform.position;

			while (true)
			{
				// Speed is in 2D units per second: moving 0.5 units in a 0.02 s frame gives 25;
				// the first frame reads 0 because both positions match.
				Vector2 prevPos = pos;
				pos = transform.position;

				Vector2 delta = pos - prevPos;

				Vector2 velocity = delta / Time.deltaTime;

				speed = velocity.magnitude;

				yield return Wait.forNextFrame;
			}
		}

		public float evaluateAttenuationMultiplier()
		{
			if (muted)
			{
				return 0;
			}

			var microphone = Manager.audio.getMicrophone(audio.microphoneType);
			if (null == microphone)
			{
				return 0;
			}

			var microphonePos3 = microphone.getPosition();

			float cameraDepthAttenuation = 1f;
			if (microphone.type == AudioMicrophone.Type.Camera && audio.useDepthAttenuation)
			{
				// Depth factor example: nearZoom 15, farZoom 25 and a camera height of 20 give
				// 0.5; a linear curve keeps 0.5, and Lerp(1, 0.2, 0.5) gives 0.6.
				var att = Manager.audio.defaultVolumes.cameraDepthAttenuation;

				float zoom = Manager.camera.currentRect.height;
				float lerp = att.lerp.Evaluate(Math2d.inverseLerpClamped(att.nearZoom, att.farZoom, zoom));
				cameraDepthAttenuation = Mathf.Lerp(att.nearAttenuation, att.farAttenuation, lerp);
			}

			// A shape value of 0.5, maxVolumeRange 0.8, attenuation 1 and a depth factor of 0.6
			// give 0.24.
			return shapeData.evaluateAttenuationMultiplier(microphonePos3) * audio.maxVolumeRange * attenuation * cameraDepthAttenuation;
		}

		public float evaluatePanning()
		{
			if (muted || !audio.usePanner)
			{
				return 0;
			}

			var microphone = Manager.audio.getMicrophone(audio.microphoneType);
			if (null == microphone)
			{
				return 0;
			}

			var microphonePos = microphone.getPosition();

			return shapeData.evaluatePanning(microphonePos);
		}

		bool IFeedbackShapeEmitter.defaultEmitter { get { return defaultEmitter; } }

		bool IFeedbackShapeEmitter.matchTag(FeedbackEmitterTag _tag)
		{
			return _tag == tag;
		}

		float IFeedbackShapeEmitter.speed { get { return speed; } set { speed = value; } }

		Transform IFeedbackShapeEmitter.transform { get { return transform; } }

        FeedbackShapeEmitter.AudioData IFeedbackShapeEmitter.audio { get { return audio; } }

        FeedbackShapeEmitter.VisualData IFeedbackShapeEmitter.visual { get { return visual; } }

		float IFeedbackShapeEmitter.evaluateAttenuationMultiplier()
		{
			return evaluateAttenuationMultiplier();
		}

		float IFeedbackShapeEmitter.evaluatePanning()
		{
			return evaluatePanning();
		}

		bool IFeedbackShapeEmitter.muted { get { return muted; } }

		Rect IFeedbackShapeEmitter.evaluateBoundingRect()
		{
			return shapeData.evaluateBoundingRect();
		}

		FeedbackShapeEmitterData.Type IFeedbackShapeEmitter.shape { get { return shape; } }


		bool IFeedbackShapeEmitter.isCustomEmitter { get { return false; } }

		BaseMonoBehaviour IFeedbackShapeEmitter.userData 
		{
			get { return userData; }
		}


		[Serializable]
		public class AudioData
		{
			public AudioMicrophone.Type microphoneType;

			public enum BlendingMode
			{
				Max,
				Add,
				Minus
			}
			public BlendingMode blendMode;

			[Tooltip("if true, the volume will be attenuated depending the microphone delta z position or camera zoom depending microphone type")]
			public bool useDepthAttenuation;

			public float attenuationVolumeDist
			{
				get
				{
					if (microphoneType == AudioMicrophone.Type.Camera)
					{
						// A camera microphone widens the distance with the view: volumeDist 17, a
						// camera width of 30 and a 0.1 percentage give 20.
						return volumeDist + Manager.camera.currentRect.width * Manager.audio.volumeCameraDistOffsetPercentageWidth;
					}
					return volumeDist;
				}
			}

			public bool useSeparatedDistVolume;

			[SerializeField]
			[VisibleOn(false)]
			private float volumeScale = 1f;
			
			[SerializeField]
			[DependsOnNot("useSeparatedDistVolume", default(DependsOnAttribute.Mode))]
			private float volumeDist = 17f;

			[DependsOn("useSeparatedDistVolume", default(DependsOnAttribute.Mode))]
			public SeparatedDist separatedDist;

			[Range(0, 1)]
			public float maxVolumeRange = 1f;

			public bool usePanner = true;

			[SerializeField]
			[VisibleOn(false)]
			[DependsOn("usePanner", default(DependsOnAttribute.Mode))]
			private float panningScale = 1f;

			[SerializeField]
			[DependsOn("usePanner", default(DependsOnAttribute.Mode))]
			private float panningDist = 14;

			public float attenuationPanningDist
			{
				get
				{
					if (microphoneType == AudioMicrophone.Type.Camera)
					{
						return panningDist + Manager.camera.currentRect.width * Manager.audio.panningCameraDistOffsetPercentageWidth;
					}
					return panningDist;
				}
			}

			[DependsOn("usePanner", default(DependsOnAttribute.Mode))]
			public bool syncPanningAndVolumeScale;

			public void onValidate()
			{
				// When synced, the panning scale and distance copy the volume values, overwriting
				// what was set for panning.
				if (usePanner && syncPanningAndVolumeScale)
				{
					panningScale = volumeScale;
					panningDist = volumeDist;
				}
			}

			[Serializable]
			public struct SeparatedDist
			{
				public float top;
				public float bottom;
				public float left;
				public float right;
			}
		}

		[Serializable]
		public class VisualData
		{
			[FormerlySerializedAs("offset")]public Transform anchor;
			[DependsOn("anchor", default(DependsOnAttribute.Mode))][Tooltip("Prevent emitter from rotating along with anchor")]public bool fixedRotation;

			public bool handleFacing;
			public bool handleContactOrientation;

			public bool handleSpeed;
		}
	}
	
	public static class AudioShapeEmitterDataExtensions
    {
        public static bool matchType(this FeedbackShapeEmitterData _this, FeedbackShapeEmitterData.Type _type)
        {
            // A null shape matches no type.
            if (_this == null)
            {
                return false;
            }
            switch (_type)
            {
                case FeedbackShapeEmitterData.Type.Circle:
                    return (_this is FeedbackShapeEmitterDataCircle);
                case FeedbackShapeEmitterData.Type.Global:
                    return (_this is FeedbackShapeEmitterDataGlobal);
                // Circle, rect and spline shapes derive from the point shape, so they also match
                // Point.
                case FeedbackShapeEmitterData.Type.Point:
                    return (_this is FeedbackShapeEmitterDataPoint);
                case FeedbackShapeEmitterData.Type.Rect:
                    return (_this is FeedbackShapeEmitterDataRect);
                case FeedbackShapeEmitterData.Type.Spline:
                    return (_this is FeedbackShapeEmitterDataSpline);
            }
            // Mesh falls through to here, so it never matches.
            return false;
        }
    }

	public class FeedbackShapeEmitterData
	{
        protected IFeedbackShapeEmitter owner;

		public RectTransform rectTransform { get; private set; }

		public virtual void init(IFeedbackShapeEmitter _owner)
		{
            owner = _owner;
			// The RectTransform can be null when the owner has none; the bounding rect then falls
			// back to a zero-size rect at the owner's position.
			rectTransform = _owner.transform.GetComponent<RectTransform>();
		}

		public virtual Rect evaluateBoundingRect()
		{
			if (rectTransform == null)
			{
				var pos = owner.transform.position;
				return new Rect(pos.x, pos.y, 0f, 0f);
			}
			return rectTransform.rect;
		}

		/// <summary>
		/// Shapes that don't override these, such as global and mesh, give full volume and centred
		/// panning wherever the microphone is.
		/// </summary>
		public virtual float evaluateAttenuationMultiplier(Vector2 _position)
		{
			return 1.0f;
		}

		public virtual float evaluatePanning(Vector2 _position)
		{
			return 0f;
		}

        protected AudioMicrophone.Type micType { get { return owner.audio.microphoneType; } }

		public enum Type
		{
			Rect,
			Point,
			Circle,
			Spline,
			Global,
            Mesh
		}
		/// <summary>
		/// Each call returns a new, uninitialised shape, so callers must call init with the owner
		/// before evaluating.
		/// </summary>
		public static FeedbackShapeEmitterData create(GameObject _gameObject, FeedbackShapeEmitterData.Type _type)
		{
			switch (_type)
			{
				case FeedbackShapeEmitterData.Type.Circle:
					return new FeedbackShapeEmitterDataCircle();

				case FeedbackShapeEmitterData.Type.Global:
					return new FeedbackShapeEmitterDataGlobal();

				case FeedbackShapeEmitterData.Type.Point:
					return new FeedbackShapeEmitterDataPoint();

				case FeedbackShapeEmitterData.Type.Rect:
					return new FeedbackShapeEmitterDataRect();

				case FeedbackShapeEmitterData.Type.Spline:
					return new FeedbackShapeEmitterDataSpline();

				case FeedbackShapeEmitterData.Type.Mesh:
					return new FeedbackShapeEmitterDataMesh();

				// Unknown types get the base shape with its constant full volume.
				default:
					return new FeedbackShapeEmitterData();
			}
		}
	}

	public class FeedbackShapeEmitterDataGlobal : FeedbackShapeEmitterData
	{

	}

	public class FeedbackShapeEmitterDataMesh : FeedbackShapeEmitterData
	{
		private FeedbackShapeEmitterMeshUserData meshData;

		public override void init(IFeedbackShapeEmitter _owner)
		{
			base.init(_owner);
			// Null when userData is not mesh user data, because as yields null.
			meshData = _owner.userData as FeedbackShapeEmitterMeshUserData;
		}
	}


	public class FeedbackShapeEmitterDataCircle : FeedbackShapeEmitterDataPoint
	{
		/// <summary>
		/// Full volume inside the circle that fits the rect; outside, the point rule applies from
		/// the circle's edge.
		/// </summary>
		public override float evaluateAttenuationMultiplier(Vector2 _position)
		{
			// The radius is half the smaller side: a 4 by 6 rect gives 2.
			float radius = Mathf.Min(rectTransform.rect.width, rectTransform.rect.height) * 0.5f;
			Vector2 center = rectTransform.position2d();
			Vector2 delta = _position - center;
			float dist = delta.magnitude;
			if (dist <= radius)
			{
				return 1f;
			}
			// The query point is pulled toward the centre by the radius, so the point rule sees
			// only the distance past the edge: a distance of 5 becomes 3.
			return base.evaluateAttenuationMultiplier(center + delta * ((dist - radius) / dist));
		}
	}

	public class FeedbackShapeEmitterDataRect : FeedbackShapeEmitterDataPoint
	{
		/// <summary>
		/// Full volume inside the rect; outside, the point rule applies from its nearest point.
		/// </summary>
		public override float evaluateAttenuationMultiplier(Vector2 _position)
		{
			Rect rect = rectTransform.rect;
			Vector2 center = rectTransform.position2d();
			Vector2 local = _position - center;
			// Clamping the offset to the rect bounds gives the nearest point inside, and the
			// leftover offset is the distance outside. With xMin -2, xMax 2 and local (5, 0),
			// nearest is (2, 0) and the point rule sees 3; inside the rect it sees 0.
			Vector2 nearest = new Vector2(Mathf.Clamp(local.x, rect.xMin, rect.xMax), Mathf.Clamp(local.y, rect.yMin, rect.yMax));
			return base.evaluateAttenuationMultiplier(center + local - nearest);
		}
	}

	public class FeedbackShapeEmitterDataSpline : FeedbackShapeEmitterDataPoint
	{
		private Swing.Geometry.Spline spline;

		public override void init(IFeedbackShapeEmitter _owner)
		{
			base.init(_owner);
			// Null if the owner has no Spline component; evaluation then uses the plain point
			// rule.
			spline = _owner.transform.GetComponent<Swing.Geometry.Spline>();
		}

		/// <summary>
		/// The point rule applies from the spline's nearest point; without a spline, from the
		/// emitter's position.
		/// </summary>
		public override float evaluateAttenuationMultiplier(Vector2 _position)
		{
			if (spline == null)
			{
				return base.evaluateAttenuationMultiplier(_position);
			}
			Vector2 nearest = spline.getClosestPoint(_position).point;
			// Re-centring the offset from the nearest spline point onto the emitter makes the
			// point rule measure the distance to the spline.
			return base.evaluateAttenuationMultiplier(rectTransform.position2d() + _position - nearest);
		}
	}

	public class FeedbackShapeEmitterDataPoint : FeedbackShapeEmitterData
	{
		public override float evaluateAttenuationMultiplier(Vector2 _position)
		{
			Vector2 deltaPos = _position - rectTransform.position2d();

			float dist = deltaPos.magnitude;
			var testDAT = owner.audio.attenuationVolumeDist;
			// Distance is divided by the volume distance before sampling the microphone type's
			// curve: 8.5 units with a distance of 17 samples at 0.5.
			var retest = dist / testDAT;
			return Manager.audio.getVolumeCurve(micType).sample(retest);
		}

		public override float evaluatePanning(Vector2 _position)
		{
			// Only the signed horizontal offset counts; a microphone 7 units to the right with a
			// panning distance of 14 samples at 0.5.
			float deltaPosX = _position.x - rectTransform.position2d().x;
			var dd = owner.audio.attenuationPanningDist;
			return Manager.audio.getPanningCurve(micType).sample(deltaPosX / dd);
		}
	}
}
