/*
 * Player state that rides a twist-release spline. Moving runs at maxSpeed, and pressing yap
 * triggers a release step on the releasable plus a burst toward maxSpeedBurst. The burst then
 * drops back to maxSpeed. When the releasable reports shouldEndTwist on re-entering Moving, the
 * state expulses: to unactive in merge mode, otherwise to fall. Each update places the player
 * along the spline. On exit the player returns to the entry position, and the ribbon, sorting
 * transforms and feedback are restored.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons {
	using Ribbon = Swing.Geometry.Ribbon;

	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StateTwistRelease : State {
			public struct Param {
				public TwistReleaseSequenceEvent evt;

				internal void reset() {
					evt = null;
				}
			}

			private enum Step {
				Invalid,
				Enter,
				Moving,
				BurstAcceleration,
				BurstDeceleration,
				Expulse,
				Done
			}

			public float maxSpeedBurst = 150f;
			public float maxSpeed = 20f;
			public float accelerationBurst = 60f;
			public float accelerationTime = 0.8f;
			[DependsOn("forceExitSpeed")]
			public float exitSpeed = 10f;
			public bool forceExitSpeed = false;
			public FeedbackController enterFeedback;
			public FeedbackController exitFeedback;
			public Param param;

			float dist = 0f;
			float speed = 0f;
			bool mergeMode = false;
			Spline spline = null;
			private Transform ribbonTransformParent;
			private Transform ribbonFrontSortingRestore;
			private Transform ribbonBackSortingRestore;
			Vector3 entrancePos;
			Vector3 exitPosition;
			PlayerTravelRibbonRenderer ribbon => owner.ribbon;

			float timeInStep = 0f;
			Step step = Step.Invalid;
			/// <summary>
			/// Runs entry actions only, and requesting the current step does nothing. Entering
			/// Moving can immediately redirect to Expulse.
			/// </summary>
			void goToState(Step _step) {
				if (_step == step)
					return;

				step = _step;
				timeInStep = 0f;
				switch (step) {
				case Step.BurstAcceleration:
					owner.feedbackPlayer.play(Feedback.bank.fox.twistReleaseStep);
					param.evt.releasable.doReleaseStep();
					break;
				case Step.Moving:
					if (param.evt.releasable.shouldEndTwist) {
						goToState(Step.Expulse);
					}
					break;
				}
			}

			private void updateState(float _dt) {
				switch (step) {
				case Step.BurstAcceleration:
					speed = Mathf.Min(speed + accelerationBurst * _dt, maxSpeedBurst);
					dist += speed * _dt;

					// The burst ends after accelerationTime or at burst top speed. Starting from
					// 20 at 60 units/s², 0.8 s only reaches 68, so with these defaults the time
					// limit decides.
					if (timeInStep > accelerationTime || speed.approx(maxSpeedBurst))
						goToState(Step.BurstDeceleration);
					break;
				case Step.BurstDeceleration:
					// Deceleration lasts a single update. Speed drops straight to maxSpeed and the
					// step returns to Moving, where shouldEndTwist is checked.
					speed = maxSpeed;
					dist += speed * _dt;
					goToState(Step.Moving);
					break;

				case Step.Moving:
					speed = maxSpeed;
					dist += speed * _dt;

					if ((bool)gamepad.yap)
						goToState(Step.BurstAcceleration);
					break;

				case Step.Expulse:
					// Step is set to Done before the state switch, so the update stops positioning
					// the player.
					goToState(Step.Done);
					if (mergeMode) {
						states.current = states.unactive;
					}
					else {
						owner.states.current = owner.states.fall;
					}
					break;
				}
				timeInStep += _dt;
            }

			public override void onStateEnter() {
				base.onStateEnter();

				entrancePos = transform3D.position;
				exitPosition = entrancePos;

				Spline _spline = param.evt.spline;

                stick.unstick();

				owner.hideDuringTravelRibbonBegin();
				owner.eyesSpirit(false);

				ribbon.gameObject.SetActive(true);
				ribbon.ribbon = (Ribbon)_spline;

				ribbonTransformParent = ribbon.transform.parent;
                ribbon.transform.parent = _spline.transform;
                ribbon.transform.setLocalIdentity();

				owner.isFacingRight = true;

                if (enterFeedback)
					Manager.feedback.play(enterFeedback, transform3D.position, owner);

                owner.feedbackPlayer.play(Feedback.bank.fox.useTravelRibbon);

                // Original sorting transforms are kept so exit can restore them after the event's
                // overrides.
                ribbonFrontSortingRestore = owner.ribbonFront.sortingTransform;
                ribbonBackSortingRestore = owner.ribbonBack.sortingTransform;


                if (param.evt.frontSortingOrder) {
                    owner.ribbonFront.sortingTransform = param.evt.frontSortingOrder;
                }
                if (param.evt.backSortingOrder) {
                    owner.ribbonBack.sortingTransform = param.evt.backSortingOrder;
				}

				param.evt.releasable.startTwist();

                


                goToState(Step.Moving);
                // spline is assigned here and read by every later update.
                mergeMode = param.evt.releasable.mode == TwistReleasableMode.Merge;
				spline = param.evt.spline;
			}

			public override void onStateExit() {
				base.onStateExit();

				param.evt.releasable.endTwist();

                if (forceExitSpeed)
					exitSpeed.UnusedValue();

                if (exitFeedback)
					Manager.feedback.play(exitFeedback, transform3D.position, owner);

                // Puts the player back where it entered the state and clears its velocity.
                transform3D.position = exitPosition;
                owner.velocity = Vector2.zero;


                owner.forceFacingRight(false);
				owner.hideDuringTravelRibbonEnd();
				owner.eyesSpirit(true);

				ribbon.gameObject.SetActive(false);
				ribbon.ribbon = null;
				ribbon.transform.parent = ribbonTransformParent;
				param.reset();
				dist = 0f;
                speed = 0f;

                owner.feedbackPlayer.stop(Feedback.bank.fox.useTravelRibbon, false);

                owner.ribbonFront.sortingTransform = ribbonFrontSortingRestore;
                owner.ribbonBack.sortingTransform = ribbonBackSortingRestore;
			}

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				updateState(_dt);

				if (step == Step.Done)
					return;

				if (dist < spline.totalLength) {

					float spl_length = spline.totalLength;
					float str_faked_length = ribbon.length;
					float str_faked_cursor = dist / spl_length;
					ribbon.cursor = str_faked_cursor;

					// Uses the same scaling as the meteor travel: the player distance is (length +
					// ribbon length) × fraction, clamped to the spline end.
					float _cursor0 = (spl_length + str_faked_length) * str_faked_cursor;
					float cursor0 = Mathf.Min(_cursor0, spl_length);

					Vector3 pos = spline.transform.TransformPoint(spline.getPosAtDistance(cursor0));

		            // Whenever the position changes, velocity is set to a fifth of the measured
		            // velocity.
		            if (transform3D.position != pos)
						owner.velocity = owner.actualVelocity * 0.2f;

					transform3D.position = pos;
				}
				else {
					// Past the end, dist becomes length minus dist. For example, 10 − 10.5 gives
					// −0.5.
					dist = spline.totalLength - dist;
				}
			}

			public override bool canOpenSeasonSelector() => false;

			public override bool canYap() => true;

		}
	}
}
