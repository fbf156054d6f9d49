/*
 * Player state that pins the character to an anchor each update. Pressing jump flips facing,
 * launches the player along the event's impulse and hands over to the fall state as a jump with a
 * 0.1 s air-control lock.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {

	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StateAnchor : State {
			public AnchorEvent anchorEvent { get; set; }

			public override void onStateEnter() {
				base.onStateEnter();
				parameters.triggerAnchor();

				stickToAnchor();
			}

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				stickToAnchor();

				if (gamepad.jump.WasPressed) {
					owner.forceFacingRight(!owner.isFacingRight);

					owner.velocity = anchorEvent.impulseDirection * anchorEvent.impulseSpeed;

					states.fall.param.bounceAirControlLockDuration = 0.1f;
					states.fall.param.isJump = true;
					states.current = states.fall;
				}
			}

			private void stickToAnchor() {
				// Reads the anchor's position every frame, so if the anchor moves the player
				// follows it.
				owner.transform2D.position = anchorEvent.transform.position2d();
			}

			public override bool canOpenSeasonSelector() => false;

			public override bool canYap() => true;
		}
		
	}
}
