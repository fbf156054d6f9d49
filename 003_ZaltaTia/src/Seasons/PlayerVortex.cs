/*
 * Entering the trigger only sends a VortexGrabEvent to the entering object; the rest is state for
 * the holder to drive. onPlayerEnter restarts the timer and aim, handleMoveInput turns the aim and
 * moves the vortex each call, canExpulse gates the release, and checkPositionReinit can return the
 * vortex to its spawn point.
 */
using UnityEngine;
using InControl;
using Swing;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Grabs the player entering its trigger. While held, the move input aims the impulse and
	/// drags the vortex within moveRadius of its start; jump expulses the player along the aim.
	/// </summary>
	public abstract class PlayerVortex : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public Vector2 initialDirection = Vector2.up;
		[Tooltip("Degrees per second the aim turns toward the move input")]
		public float aimSpeed = 360f;
		public float impulseSpeed = 20f;
		public float moveSpeed = 2f;
		public float moveRadius = 0f;
		[Tooltip("Time held before jump may expulse the player")]
		public float minTimeInside = 0.2f;
		public float gravityMultiplier = 1f;
		public PhysicsCurveContext curveType = PhysicsCurveContext.BallisticCurve;
		public bool reinitPositionOnExpulse = true;

		Vector2 direction;
		Vector2 startPosition;
		float enterTime;

		protected override void Awake()
		{
			base.Awake();
			// Read once here, so moveRadius and the position reset are measured from where the
			// vortex spawned.
			startPosition = transform.position2d();
			direction = initialDirection.normalized;
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (_data.state == TriggerData.State.Enter)
				_data.activator.sendEvent(new VortexGrabEvent { sender = this, vortex = this });
		}

		public void onPlayerEnter()
		{
			enterTime = Time.time;
			direction = initialDirection.normalized;
		}

		public void handleMoveInput()
		{
			var actions = InputManager.inGameActions;
			var input = new Vector2(Mathf.Clamp(actions.moveRight.Value - actions.moveLeft.Value, -1, 1), Mathf.Clamp(actions.moveUp.Value - actions.moveDown.Value, -1, 1));
			// A dead zone: input shorter than 0.1 (squared 0.01) leaves both aim and position
			// unchanged.
			if (input.sqrMagnitude < 0.01f)
				return;

			float current = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
			float turn = aimSpeed * Time.deltaTime;
			// The turn is capped per frame. Aim at 0°, input straight left (180°), aimSpeed 360
			// and dt 1/60 give a cap of 6°, so DeltaAngle's 180 is clamped to 6 and the aim
			// becomes 6°.
			float angle = (current + Mathf.Clamp(Mathf.DeltaAngle(current, Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg), -turn, turn)) * Mathf.Deg2Rad;
			direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

			if (moveRadius > 0f)
			{
				// The offset from the start is clamped to moveRadius: radius 1 and an offset of
				// (1.2, 0) place the vortex at start + (1, 0).
				var offset = transform.position2d() + input * (moveSpeed * Time.deltaTime) - startPosition;
				transform.position2d(startPosition + Vector2.ClampMagnitude(offset, moveRadius));
			}
		}

		public Vector2 getImpulseDirection()
		{
			return direction;
		}

		public float getImpulseSpeed()
		{
			return impulseSpeed;
		}

		public bool canExpulse()
		{
			// With minTimeInside 0.2, this turns true 0.2 s after onPlayerEnter.
			return Time.time - enterTime >= minTimeInside;
		}

		public void checkPositionReinit()
		{
			if (reinitPositionOnExpulse && moveRadius > 0f)
				transform.position2d(startPosition);
		}

		public PhysicsCurveContext getCurveType()
		{
			return curveType;
		}

		public float getGravityMultiplier()
		{
			return gravityMultiplier;
		}
	}
}
