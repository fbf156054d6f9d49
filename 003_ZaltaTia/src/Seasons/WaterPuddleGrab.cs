/*
 * Attaches a charging effect to an object standing in a puddle and makes it follow the object
 * along the puddle's ribbon. Once the object stays horizontally still for long enough, it sends a
 * grab event and then removes itself. The attach call moves the state machine to CheckFirstMove,
 * and LateUpdate drives it from there. If either the puddle or the attached object disappears, it
 * moves to Detached, which waits for the particles to end and then destroys this object.
 */
using UnityEngine;
using Swing;
using Swing.PatchAnimation;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	public abstract class WaterPuddleGrab : BaseMonoBehaviour
	{
		public FeedbackPlayer feedbackPlayer;
		public PuddleFeedbackBank bank;

		public ParticleSystem spiral;
		public ParticleSystem spiralSteam;
		public ParticleSystem glowBurst;

		public float timeBeforeGrab = 3;
		public float noMoveThreashold = 0.05f;
		public FloatRange spiralAlphaColor = new FloatRange(0.27450982f, 1);
		public FloatRange spiralScale = new FloatRange(1, 1.5f);
		public FloatRange glowColor = new FloatRange(0, 1);
		public FloatRange glowScale = new FloatRange(0.1f, 1);
		
		private WaterPuddle puddle;
		private GameObject attachedObject;
		private float scaleAndColorFactor;
		private float timeWithNoMove;
		private Vector2 posPrev;
		private Vector2 pos;
		private float distance;
		private float distanceTarget;

		private enum State
		{
			Invalid,
			CheckFirstMove,
			CheckGrab,
			Grab,
			Detached,
		}
		private State state = State.Invalid;

		private void goToState(State _state)
		{
			// The same-state guard makes repeated Detached requests from later frames do nothing,
			// so the detaching coroutine starts only once.
			if(state == _state) return;
			state = _state;
			switch(state)
			{
				case State.CheckFirstMove:
					// The effect starts invisible, with both positions set to the object's current
					// position, so the first frame measures no movement. The distance is snapped
					// to the target instead of easing toward it.
					scaleAndColorFactor = 0;
					pos = posPrev = attachedObject.transform.position2d();
					computeTargetDistance();
					distance = distanceTarget;
					updateWorldPosition();
					break;
				case State.CheckGrab:
					timeWithNoMove = 0;
					computeTargetDistance();
					updateScaleAndColor();
					spiral.Play();
					spiralSteam.Play();
					feedbackPlayer.play(bank.chargeGrab);
					break;
				case State.Detached:
					StartCoroutine(detachingCoroutine());
					break;
				case State.Grab:
					feedbackPlayer.play(bank.grab);
					glowBurst.Play();
					var e = new PuddleGrabEvent();
					e.sender = puddle;
					e.puddle = puddle;
					attachedObject.sendEvent(e, false, false);
					// Grab passes straight on to Detached in the same call, so the charge effect
					// stops right after the event is sent.
					goToState(State.Detached);
					break;
			}
		}

		private System.Collections.IEnumerator detachingCoroutine()
		{
			feedbackPlayer.stop(bank.chargeGrab, false);
			spiral.Stop();
			spiralSteam.Stop();
			bool allDead = false;
			// Waits until all three particle systems have stopped, then waits one more frame
			// before destroying this game object.
			while(!allDead)
			{
				if(!spiral.isPlaying && !spiralSteam.isPlaying && !glowBurst.isPlaying)
				{
					allDead = true;
				}
				yield return Wait.forNextFrame;
			}
			yield return Wait.forNextFrame;
			var go = gameObject;
			destroy(ref go);
		}

		/// <summary>
		/// The attached object's latest position is converted into the ribbon's local space, and
		/// its closest point on the ribbon becomes the target distance along the path.
		/// </summary>
		private void computeTargetDistance()
		{
			Vector3 pathPos = puddle.ribbon.transform.InverseTransformPoint(pos);
			Math2d.ClosestPointToPolyLineResult closest = puddle.ribbon.getClosestPoint(pathPos);
			distanceTarget = puddle.ribbon.getDistanceAtEdgeT(closest.index, closest.edgeT);
		}

		private void updateWorldPosition()
		{
			// WARNING - use the "scaled" versions for the computation if RibbonComponent
			var pos = puddle.ribbon.getPosAtDistance(distance);
			Vector3 worldPos = puddle.ribbon.transform.TransformPoint(pos);
			transform.position2d(worldPos);
		}

		private void updateState(float _dt)
		{
			if(!puddle)
			{
				goToState(State.Detached);
				return;
			}
			if(attachedObject)
			{
				posPrev = pos;
				pos = attachedObject.transform.position2d();
			}
			else
			{
				goToState(State.Detached);
				return;
			}

			// The factor and the still-time update before the state switch, so they also apply in
			// CheckFirstMove, where the factor decays toward 0.
			updateScaleAndColorFactor(_dt);
			updateTimeWithNoMove(_dt);
			updateScaleAndColor();

			switch(state)
			{
				case State.CheckFirstMove:
					// Only horizontal movement counts, measured between two consecutive LateUpdate
					// calls.
					if(Mathf.Abs(pos.x - posPrev.x) > noMoveThreashold)
					{
						goToState(State.CheckGrab);
					}
					break;

				case State.CheckGrab:
					computeTargetDistance();
					// The effect eases toward the object's distance along the ribbon at rate 5
					// rather than jumping to it.
					distance = Math2d.interpolateTo(distance, distanceTarget, _dt, 5);
					updateWorldPosition();
					if(timeWithNoMove > timeBeforeGrab)
					{
						goToState(State.Grab);
					}
					break;
			}
		}

		private void updateScaleAndColorFactor(float _dt)
		{
			switch(state)
			{
				case State.CheckGrab:
				case State.Grab:
					// The factor rises toward 1 at rate 10 while charging or grabbing, and falls
					// toward 0 at rate 5 in any other state.
					scaleAndColorFactor = Math2d.interpolateTo(scaleAndColorFactor, 1, _dt, 10);
					break;
				default:
					scaleAndColorFactor = Math2d.interpolateTo(scaleAndColorFactor, 0, _dt, 5);
					break;
			}
		}

		private void updateTimeWithNoMove(float _dt)
		{
			if(Mathf.Abs(pos.x - posPrev.x) > noMoveThreashold)
			{
				timeWithNoMove = 0;
			}
			else
			{
				timeWithNoMove += _dt;
			}
		}

		private void updateScaleAndColor()
		{
			// For example, 1.5 s of stillness out of a 3 s timeBeforeGrab with the factor at 1
			// gives t = 0.5. The still-time ratio is clamped at 1, so waiting longer does not push
			// t past 1. The spiral's alpha is additionally multiplied by the factor.
			float t = Mathf.Clamp01(timeWithNoMove / timeBeforeGrab) * scaleAndColorFactor;

			spiral.startColor = spiral.startColor.a(spiralAlphaColor.lerp(t) * scaleAndColorFactor);

			spiral.transform.localScale = new Vector3(
				1,
				spiralScale.lerp(t),
				1);
			
			spiralSteam.startColor = spiralSteam.startColor.a(glowColor.lerp(t));

			spiralSteam.transform.localScale = new Vector3(
				glowScale.lerp(t),
				glowScale.lerp(t),
				1);
		}

		public bool isAttachedTo(GameObject _attachedObject)
		{
			return this.attachedObject == _attachedObject;
		}
		
		/// <summary>
		/// With move tracking, the object skips CheckFirstMove and starts charging at once, after
		/// CheckFirstMove has still set up the positions and distance.
		/// </summary>
		public void attach(WaterPuddle _puddle, GameObject _attachedObject, bool _trackMove)
		{
			puddle = _puddle;
			attachedObject = _attachedObject;
			goToState(State.CheckFirstMove);
			if(_trackMove)
			{
				goToState(State.CheckGrab);
			}
		}
		
		public void detach()
		{
			goToState(State.Detached);
		}

		protected override void LateUpdate()
		{
			dummy_LateUpdate();
			updateState(Time.deltaTime);
		}
	}
}
