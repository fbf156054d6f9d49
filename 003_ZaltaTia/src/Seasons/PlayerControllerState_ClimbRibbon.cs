/*
 * Player state that carries the character along a spline one edge at a time at a fixed speed. The
 * climb animation's normalized time tracks progress within the current edge. initJump sets up one
 * edge and returns false once no edges remain. The update uses that false to launch the player
 * upward into the fall state.
 */
using Swing.Geometry;
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons {

	public abstract partial class PlayerController {
		[System.Serializable]
		protected class StateClimbRibbon : State {
			public Spline spline { get; set; }
			public float speed = 10f;

			int jumpCount = 0;
			int jumpId = 0;
			float distStart = 0f;
			float distEnd = 0f;
			float dist = 0f;

			public override void onStateEnter() {
				base.onStateEnter();

				owner.stick.unstick();
				owner.velocity = Vector2.zero;

				// Edge count is nodeCount - 1. For example, a 3-node spline gives edges 0 and 1.
				jumpCount = spline.nodeCount - 1;
				initJump(0);

				parameters.triggerClimbRibbon();
            }

			public override void onStateUpdate(float _dt) {
				base.onStateUpdate(_dt);

				dist += _dt * speed;

				bool hasReachedEndOfCurrentSegment = false;
				if (dist > distEnd) {
					dist = distEnd;
					hasReachedEndOfCurrentSegment = true;
				}

				// Maps dist from [distStart, distEnd] to [0, 1]. For example, start 4, end 8 and
				// dist 6 give an animation time of 0.5.
				float t = Math2d.homotheticTransform(distStart, distEnd, 0f, 1f, dist);
				animator.Play(AnimatorParameters.climbRibbonHash, 0, t);

				Vector3 pos = spline.transform.TransformPoint(spline.getPosAtDistance(dist));

				owner.transform2D.position = pos;

				if (hasReachedEndOfCurrentSegment) {
					bool endWasReached = !initJump(jumpId + 1);

					if (endWasReached) {
						// Keeps the measured velocity and adds an upward jump impulse, so the
						// climb's momentum carries into the fall.
						owner.velocity = owner.actualVelocity;
						owner.velocity += owner.upGravity * states.idle.jumpSpeed;
						states.fall.param.isJump = true;
						states.current = states.fall;
					}
				}
			}


			bool initJump(int _id) {
				if (_id >= jumpCount)
					return false;

				var t = spline.transform;

				jumpId = _id;
				distStart = spline.getDistanceAtEdgeT(jumpId, 0f);
				distEnd = spline.getDistanceAtEdgeT(jumpId, 1f);
				dist = distStart;
				Vector3 posA = t.TransformPoint(spline.getPosAtDistance(distStart));

				Vector3 posB = t.TransformPoint(spline.getPosAtDistance(distEnd));

				Vector2 dir = (Vector2)(posB - posA);

				owner.transform2D.position = posA;

				// Faces right when the edge runs rightward in world space.
				owner.forceFacingRight(dir.dot(Vector2.right) > 0);

				return true;
			}

			public override bool canOpenSeasonSelector() => false;

			public override bool canYap() => false;
		}
	}
}
