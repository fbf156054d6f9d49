/*
 * Compares the player's position with a pivot beside the upper rock. If the player is on the far
 * side, the locusts are released at once; otherwise both rocks slide and Update releases the
 * locusts once both slides report done.
 */
using UnityEngine;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons {
	public abstract class LocustSymbolEffectStones : LocustSymbolEffect {
		//////////////////////////
		// INSPEKTOR
		/////////////////////////
		public LocustSlidingRock rockInDownPos; 
		public LocustSlidingRock rockInUpPos;

		
		//////////////////////////
		// LOGIC
		/////////////////////////
		private bool isTrigged = false;

		public override void trigger() {
			var posUp = rockInUpPos.transform.position2d();
			var posDown = rockInDownPos.transform.position2d();

			// The normal points horizontally from the lower rock toward the upper one, and the
			// pivot sits one unit back from the upper rock along it. Example: up (5,3) and down
			// (2,0) give normal (1,0) and pivot (4,3).
			var normal = posUp.x > posDown.x ? new Vector2(1f,0f) : new Vector2(-1f,0f) ;
			var pivot = posUp - normal * 1f;

			var posPlayer = Manager.main.player.transform.position2d();
			var dif = posPlayer - pivot;

			// With that pivot, a player at (6,1) gives dif (2,-2) and dot 2, so the locusts are
			// released immediately.
			if (Vector2.Dot (dif, normal) >= 0f) {
				//its destiny that is chosen
				onEventDone();
			} else {
				//its your fault you should have done that
				rockInDownPos.triggerDown();
				rockInUpPos.triggerUp();
				isTrigged = true;
			}
		}
		
		

		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////

		protected override void Update() {
			base.Update ();
			// Cleared before calling onEventDone, so the release happens once per trigger.
			if (isTrigged && rockInDownPos.isSlidingDone && rockInUpPos.isSlidingDone) {
				isTrigged = false;
				onEventDone ();
			}
		}
		
	}
}
