/*
 * Player state that slides the character from its entry position to the expulse point over a
 * twelfth of a second, facing along the impulse. It then launches the player along the impulse and
 * passes bounce settings to the fall state.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {

	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StateEelExpulse : State {
			public float airControlLockDuration = 1f;
			private const float landingAnimLength = 1f / 12f;

			public EelExpulseEvent expulse;

			Vector2 bounceInitPos;

			public override void onStateEnter() {
				base.onStateEnter();
				bounceInitPos = transform2D.position;

				float dotBouncedDir = expulse.impulseDirection.dot(Vector2.right);

				owner.isFacingRight = dotBouncedDir > 0f;
			}

			public override void onStateExit() {
				base.onStateExit();
				expulse = null;
			}

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);

				var t = timeInState / landingAnimLength;

				// On the last frame t exceeds 1, and Vector2.Lerp clamps it, so the position
				// settles exactly on the expulse point.
				transform2D.position = Vector2.Lerp(bounceInitPos, expulse.position, t);

				if (timeInState > landingAnimLength) {
					owner.velocity = expulse.impulseDirection * expulse.impulseSpeed;

					// float.MaxValue keeps air control locked for the whole fall when the event
					// disallows it.
					states.fall.param.bounceAirControlLockDuration = expulse.allowAirControl ? airControlLockDuration : float.MaxValue;

					states.fall.param.isBounce = true;
					states.fall.param.bounceContext = expulse.curveType;
					states.fall.param.isJump = true;
					states.fall.param.allowVerticalCameraMove = true;
					states.current = states.fall;
				}
			}

			public override bool canOpenSeasonSelector() => false;

			public override bool canYap() => true;
		}

	}
}
