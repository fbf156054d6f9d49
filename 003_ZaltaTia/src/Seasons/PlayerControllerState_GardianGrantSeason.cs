/*
 * Player state that levitates the character straight up by levitateAltitude with a smoothed ease.
 * Once it reaches the top, it shows the season orb and grants the SpiritReceptacle power. It stays
 * floating until a GiveControlBackEvent arrives, which sends it to the fall state without a jump.
 * Leaving the state hides the orb.
 */
using UnityEngine;
namespace ZaltaTia.Seasons {

	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StateGardianGrantSeason : State {
			public float levitateAltitude = 2f;
			public float reachLevitatePosSpeed = 5f;

			private SeasonsOrb seasonOrb;
			private float positionReachTime;
			private float positionReachTimeElapsed;
			private bool positionReached;
			private Vector2 startPosition;
			private Vector2 endPosition;

			public override void onStateEnter() {
				base.onStateEnter();

				seasonOrb = owner.seasonOrb;
				positionReached = false;

				startPosition = owner.transform2D.position;
				endPosition = startPosition + Vector2.up * levitateAltitude;

				var distance = Vector2.Distance(startPosition, endPosition);

				// Travel time comes from distance over speed. For example, 2 units at 5 units/s
				// gives 0.4 s.
				positionReachTime = distance / reachLevitatePosSpeed;
				positionReachTimeElapsed = 0f;

				parameters.triggerLevitate();
			}

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);

				if (!positionReached) {
					positionReachTimeElapsed += _dt;
					// Clamping the elapsed time and raising the flag here makes the final Lerp
					// land exactly on endPosition. It also makes the orb and power step below run
					// only once.
					if (positionReachTimeElapsed > positionReachTime) {
						positionReachTimeElapsed = positionReachTime;
						positionReached = true;
					}

					owner.transform2D.position = Vector2.Lerp(startPosition, endPosition, MathfExt.smooth(positionReachTimeElapsed / positionReachTime));

					if (positionReached) {
						seasonOrb.show(owner.powersToSeasons);
						owner.addPower(Power.SpiritReceptacle);
					}
				}
			}

			public override void onStateExit() {
				base.onStateExit();
				seasonOrb.hide();
			}

			private void exitState() {
				owner.states.fall.param.isJump = false;
				owner.states.current = owner.states.fall;
			}

			internal void onEvent(GiveControlBackEvent _event) {
				exitState();
			}

			public override bool canOpenSeasonSelector() => false;

			public override bool canYap() => false;
		}
	}
}
