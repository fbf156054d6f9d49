/*
 * Player state that moves the character through a meteor travel as a step machine. It rides the
 * entrance spline and fades to black. It then loads the target region or page dependency in a
 * coroutine and holds one more second. Next it rides the exit spline while fading in, and finally
 * drops into the fall state. goToStep runs teardown for the step being left and setup for the new
 * one, while updateStep polls the condition that advances each step. Speed ramps by acceleration
 * up to maxSpeed across the whole state, and dist is reset between the two rides.
 */
using System.Collections;
using Swing.Geometry;
using UnityEngine;


namespace ZaltaTia.Seasons {
	using Ribbon = Swing.Geometry.Ribbon;

	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StateTravelMeteor : State {
			/// <summary>
			/// Input for the state: the travel event whose entrance starts the ride. It is cleared
			/// on exit.
			/// </summary>
			public struct Param {
				public MeteorTravelEvent evt;
				public void reset() => evt = null;
			}

			/// <summary>
			/// updateStep advances through these in declared order, one step at a time.
			/// </summary>
			private enum Step {
				Invalid,
				MoveAlongEntrance,
				TransitionScreenSync,
				CheckStreamPageDependencyLoaded,
				StreamPageDependencyLoaded,
				MoveAlongExit,
				Done
			}

			public float maxSpeed = 10f;
			public float acceleration = 5f;

			public FeedbackController enterFeedback;
			public FeedbackController exitFeedback;
			public Param param;

			float dist = 0f;
			float speed = 0f;
			/// <summary>
			/// Parent of the player ribbon renderer before the travel. The coroutine and
			/// onStateExit put the renderer back under it.
			/// </summary>
			private Transform ribbonTransformParent;
			MeteorTravel entrance, exit;
			GameplayPageDependencyId entranceDependency;
			MeteorTravelLinkId entranceTravelLinkId;
			Vector3 camPosInit;
			PlayerTravelRibbonRenderer ribbon => owner.ribbon;

			Step step = Step.Invalid;
			float timeInStep = 0f;

			/// <summary>
			/// Requesting the current step does nothing, so setup and teardown never repeat back to
			/// back.
			/// </summary>
			void goToStep(Step _step) {
				if (_step == step)
					return;

				var stepPrev = step;
				step = _step;
				timeInStep = 0f;

				// Teardown of the step being left. The entrance ride stops the ribbon feedback and
				// the fade step disables the entrance camera. The exit ride unhides the exit and
				// disables its camera with a smooth-out lerp.
				switch (stepPrev) {
				case Step.MoveAlongEntrance:
					owner.feedbackPlayer.stop(Feedback.bank.fox.useTravelRibbon);
					break;

				case Step.TransitionScreenSync:
					entrance.cutsceneCamera.active = false;
					break;

				case Step.MoveAlongExit:
					exit.hideForced(false);
					owner.feedbackPlayer.stop(Feedback.bank.fox.useTravelRibbon);
					exit.cutsceneCamera.lerpMode = CutsceneCamera.LerpMode.SmoothOut;
					exit.cutsceneCamera.active = false;
					break;
				}

				switch (step) {
				case Step.MoveAlongEntrance:
					entrance = param.evt.entrance;
					// Caches the entrance's dependency and link id for the loading and exit steps.
					entranceDependency = entrance.dependency;
					entranceTravelLinkId = entrance.linkedTravelId;
					setupPlayerRibbon(entrance.travelSpline);
					entrance.cutsceneCamera.alignWithCamera();
					if (entrance.moveCamera)
						entrance.cutsceneCamera.active = true;
					camPosInit = entrance.cutsceneCamera.transform.position;
					owner.feedbackPlayer.play(Feedback.bank.fox.useTravelRibbon);
					break;

				case Step.TransitionScreenSync:
					{
						// Starts a one-second black fade-out unless one is already running and
						// opaque.
						if (!Manager.ui.fade.fadingOut || !Manager.ui.fade.fadeOpaque)
							Manager.ui.fade.fadeOut(1f, true, null, false, UIFadeEffect.Type.BlackFade);
					}
					break;

				case Step.MoveAlongExit:

					exit = null;
					// With a link id, the exit is found by that id. The checkpoint nearest the
					// exit position in the entrance's region is validated facing right, and the
					// save is written to storage.
					if (entranceTravelLinkId != MeteorTravelLinkId.None) {
						exit = MeteorTravelManager.findMeteorTravel(MeteorTravel.Mode.Exit, entranceTravelLinkId);

						Checkpoint checkpoint = CheckpointManager.getNearestCheckpoint(exit.exitPos, entranceDependency.regionId());
						if (checkpoint) {
							checkpoint.validate(Checkpoint.FacingMode.ForceRight);
							GameSave.current.saveToStorage();
						}
					}
					// Without a link id, the entrance's own linked travel becomes the exit.
					if (!exit && entrance)
						exit = entrance.linkedTravel;

					setupPlayerRibbon(exit.travelSpline);


					exit.show(show: true);
					owner.feedbackPlayer.play(Feedback.bank.fox.useTravelRibbon);
					if (exit.moveCamera) {
						// Moves the cutscene camera to the start of the exit ribbon before
						// enabling it.
						Vector3 camPos0 = exit.ribbon.transform.TransformPoint(exit.ribbon.getPosAtDistance(0f));

						exit.cutsceneCamera.transform.position2d(camPos0);
						exit.cutsceneCamera.active = true;
					}
					else if (exit.cutsceneCameraMode == MeteorTravel.CutsceneCameraMode.Static) {
						exit.cutsceneCamera.active = true;
					}

					// Starting depth used by the camera depth easing during the exit ride.
					camPosInit = exit.cutsceneCamera.transform.position;

					Manager.ui.fade.fadeIn(1f, true, null, false, UIFadeEffect.Type.BlackFade);

						displayRegionName(exit.linkedTravelId);
					break;
				case Step.CheckStreamPageDependencyLoaded:
					// Loading runs as a coroutine on the owner. Its loading flag is what
					// updateStep polls to leave this step.
					owner.StartCoroutine(regionTransitionCoroutine());
					break;

				case Step.Done:
					states.current = states.fall;
					owner.resetEffects();
					break;

				case Step.StreamPageDependencyLoaded:
					break;
				}
			}

			/// <summary>
			/// Maps the exit link id to a region whose name is displayed. Ids without a mapping
			/// display nothing.
			/// </summary>
			private void displayRegionName(MeteorTravelLinkId _exitId) {
				RegionId regionId;
				switch (_exitId) {
					case MeteorTravelLinkId.TallgrassBackground1:
					case MeteorTravelLinkId.TallgrassBackground2:
						regionId = RegionId.A3;
						break;
					case MeteorTravelLinkId.TallgrassForeground1:
					case MeteorTravelLinkId.TallgrassForeground2:
						regionId = RegionId.A1;
						break;
					case MeteorTravelLinkId.FoliageTop:
						regionId = RegionId.D2;
						break;
					default:
						regionId = RegionId.None;
						break;
				}

				if (regionId == RegionId.None)
					return;

				if (Manager.ui.regionName)
					Manager.ui.regionName.display(regionId);
			}

			/// <summary>
			/// True while regionTransitionCoroutine runs.
			/// </summary>
			bool loading = false;
			IEnumerator regionTransitionCoroutine() {
				loading = true;

				Manager.ui.loadingScreen.show();
				ribbon.transform.parent = ribbonTransformParent;

				// Three dependencies save and then perform a full region transition. Any other
				// dependency that is not None loads its pages if they are not all loaded, then
				// waits frame by frame until they are.
				switch (entranceDependency) {
					case GameplayPageDependencyId.TallgrassForeground:
					case GameplayPageDependencyId.TallgrassBackground:
					case GameplayPageDependencyId.FoliageTop:
						// #SAVE_BEFORE_TRANSITION
						GameSave.current.saveToStorage(false);
						yield return Manager.streaming.transitionToRegion(Manager.main.playerRegionId, entranceDependency.regionId());
						break;

					default:
						if (entranceDependency != GameplayPageDependencyId.None) {
							var pages = Manager.gameplay.global.getGameplayPageDependency(entranceDependency);
							bool needsLoad = !pages.isNullOrEmpty() && !pages.allLoaded();
							if (needsLoad) {
								pages.ensureLoaded();
								while (!pages.allLoaded()) {
									yield return Wait.forNextFrame;
								}
							}
						}

						break;
				}

				// Waits one extra frame before hiding the loading screen.
				yield return Wait.forNextFrame;
				Manager.ui.loadingScreen.hide();

				loading = false;
			}

			private void updateStep(float _dt) {
				switch (step) {
				case Step.MoveAlongEntrance:
					if (moveAlong(entrance, _dt) == false) {
						goToStep(Step.TransitionScreenSync);
						// Reset after the step change so the exit ride starts at the beginning of
						// its spline.
						dist = 0f;
					}
					break;
				case Step.TransitionScreenSync:
					// Advances only once the fade-out has finished and the screen is fully opaque.
					if (!Manager.ui.fade.fadingOut && Manager.ui.fade.fadeOpaque)
						goToStep(Step.CheckStreamPageDependencyLoaded);
					break;
				case Step.CheckStreamPageDependencyLoaded:
					if (loading == false)
						goToStep(Step.StreamPageDependencyLoaded);
					break;
				case Step.StreamPageDependencyLoaded:
					// Holds one second on the black screen after loading.
					if (timeInStep > 1f)
						goToStep(Step.MoveAlongExit);
					break;
				case Step.MoveAlongExit:
					if (moveAlong(exit, _dt) == false)
						goToStep(Step.Done);
						break;
				}
				// Time is added after the step logic. A step entered this frame therefore already
				// has one frame's _dt on its next check.
				timeInStep += _dt;
			}

			public override void onStateEnter() {
				base.onStateEnter();

				owner.hideDuringTravelRibbonBegin();
				owner.eyesSpirit(false);

                // setup component
               ribbonTransformParent = ribbon.transform.parent;
               ribbon.gameObject.SetActive(true);
               owner.isFacingRight = true;


				// setup traveling
				goToStep(Step.MoveAlongEntrance);

				if (enterFeedback)
					Manager.feedback.play(enterFeedback, transform3D.position, owner);
			}

			public override void onStateExit() {
				base.onStateExit();


				if (exitFeedback)
					Manager.feedback.play(exitFeedback, transform3D.position, owner);

				owner.forceFacingRight(true);
				owner.hideDuringTravelRibbonEnd();
				owner.eyesSpirit(true);
				ribbon.gameObject.SetActive(false);
				ribbon.ribbon = null;
				ribbon.transform.parent = ribbonTransformParent;
				transform3D.positionZ(0f);
				param.reset();
				dist = 0f;
				speed = 0f;
			}

			private void setupPlayerRibbon(Ribbon _ribbon) {
				Ribbon _ribbonFinal = _ribbon;
            ribbon.ribbon = _ribbonFinal;
				ribbon.transform.parent = _ribbonFinal.transform;
				ribbon.transform.setLocalIdentity();
			}

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);
				// speed is not reset between the two rides, so the exit ride starts at whatever
				// speed the entrance ride reached.
				speed = Mathf.Min(speed + acceleration * _dt, maxSpeed);

				updateStep(_dt);
			}

			/// <summary>
			/// Returns false once dist reaches the spline length. Otherwise it positions the player
			/// and, for camera-moving travels, the entrance cutscene camera.
			/// </summary>
			bool moveAlong(MeteorTravel _travel, float _dt) {
				var rib = _travel.travelSpline;
				float spl_length = rib.totalLength;

				dist += speed * _dt;

				if (dist < spl_length) {

					// cursor is the fraction travelled. The player's distance is scaled by (spline
					// length + ribbon renderer length) and clamped, so the player reaches the
					// spline end before the ribbon does. For example, length 10, ribbon length 2
					// and dist 5 give cursor 0.5 and player distance 6.
					var _cursor = dist / spl_length;
					ribbon.cursor = _cursor;

					float str_faked_length = ribbon.length;
					float _cursor0 = (spl_length + str_faked_length) * _cursor;

					float cursor0 = Mathf.Min(_cursor0, spl_length);

					Vector3 pos0 = rib.transform.TransformPoint(rib.getPosAtDistance(cursor0));
					owner.transform.position = pos0;

					if (_travel.moveCamera) {
						Ribbon entrance_ribbon = entrance.ribbon;
						// Projects the player position onto the entrance ribbon and places the
						// entrance cutscene camera at that point in 2D.
						Vector3 playerPos = entrance_ribbon.transform.InverseTransformPoint(pos0);
						var res0 = entrance_ribbon.getClosestPoint(playerPos);
						float fqsdf0 = entrance_ribbon.getDistanceAtEdgeT(res0.index, res0.edgeT);
						Vector3 camPos0 = entrance_ribbon.transform.TransformPoint(entrance_ribbon.getPosAtDistance(fqsdf0));

						param.evt.entrance.cutsceneCamera.transform.position2d(camPos0);

						float camZ = param.evt.entrance.cutsceneCamera.transform.positionZ();
						float camZTarget = camPosInit.z + _travel.moveCameraOffset;
						// Eases camera depth toward its starting depth plus moveCameraOffset at
						// rate 5.
						camZ = camZ.interpolateTo(camZTarget, _dt, 5f);
						param.evt.entrance.cutsceneCamera.transform.positionZ(camZ);
					}
				}
				else {
					return false;
				}

				return true;
			}

			public override bool canOpenSeasonSelector() => false;
			public override bool canYap() => false;

		}
	}
}
