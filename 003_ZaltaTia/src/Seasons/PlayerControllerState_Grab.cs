/*
 * Player state for pulling up onto a floor edge. On entry it computes a target one stick radius
 * along and above the edge vertex and starts the climbing animation. onClimbEnter sticks the body
 * to that target and offsets the visual so the sprite appears unmoved. Each update then eases that
 * visual offset toward visualOffsetTarget over offsetReachDuration. onClimbExit hands over to
 * idle, flagged as coming from a grab.
 */
using InControl;
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons {
	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StateGrab : State {
			/// <summary>
			/// Reset value assigned on exit, so grabEdgeParam does not keep the previous edge's
			/// data.
			/// </summary>
			readonly Stick.GrabEdgeResult emptyEdgeResult = new Stick.GrabEdgeResult();

			[System.NonSerialized]
			public Stick.GrabEdgeResult grabEdgeParam;

			public float offsetReachDuration = 0.2f;
			public float startAnimTime = 0.08f;

			Vector2 endPos;
			Vector2 visualInitialOffset;

			public Vector2 visualOffsetTarget { get; private set; }

			public override void onStateEnter() {
				base.onStateEnter();

				owner.velocity = Vector2.zero;
				// Example: dirFloor (1,0), upFloor (0,1) and radius 0.5 give an offset of (0.5,
				// 0.5) from the vertex.
				Vector2 offset = grabEdgeParam.dirFloor * stick.radius + grabEdgeParam.upFloor * stick.radius;
				endPos = grabEdgeParam.vertex + offset;

				bool faceEndPos = endPos.x > grabEdgeParam.vertex.x;
				owner.forceFacingRight(faceEndPos);

				// During a U-turn the animation jumps straight to startAnimTime instead of
				// cross-fading over 0.1 s.
				if (owner.isUTurning) {
					animator.Play(AnimatorParameters.climbingHash, 0, startAnimTime);
				}
				else {
					animator.CrossFade(AnimatorParameters.climbingHash, 0.1f, 0, startAnimTime);

				}
				visualOffsetTarget = Vector2.left * offset.x;
			}

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);

				// If the stick loses its floor edge, the grab is abandoned for falling.
				if (stick.checkStickAndUpdateTransform(Stick.EdgeType.Floor) == false) {
					states.current = states.fall;
					return;
				}
				owner.forceFacingRight(endPos.x > grabEdgeParam.vertex.x);

				float t = Mathf.Clamp01(timeInState / offsetReachDuration);
				owner.visual.localPosition = new Vector3(
					Mathf.Lerp(visualInitialOffset.x, visualOffsetTarget.x, t),
					Mathf.Lerp(visualInitialOffset.y, visualOffsetTarget.y, t),
					owner.visual.localPosition.z);


				// A jump pressed mid-climb is queued for idle rather than acted on here.
				if (gamepad.jump.WasPressed)
					states.idle.jumpAnticipated = true;
			}

			public override void onStateExit() {
				base.onStateExit();
				grabEdgeParam = emptyEdgeResult;
			}

			public void onClimbEnter() {
				// The offset is the current position minus the target. After the body snaps to
				// endPos, the sprite still draws where it was.
				visualInitialOffset = transform2D.position - endPos;
				owner.visual.localPosition = new Vector3(
					visualInitialOffset.x,
					visualInitialOffset.y,
					owner.visual.localPosition.z);


				Stick.StickEdge stickEdge = new Stick.StickEdge(grabEdgeParam.floor);
				stick.stick(stickEdge, endPos);
				stick.updateTransform(_updateEdge: false);
			}


			public void onClimbExit() {
				states.idle.resetSpeedParam = true;
				states.idle.comingFromGrab = true;
				states.current = states.idle;
			}

			public override bool canOpenSeasonSelector() => false;

			public override bool canYap() => true;
		}

	}
}
