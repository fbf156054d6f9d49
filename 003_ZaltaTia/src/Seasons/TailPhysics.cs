/*
 * Bends a bone chain along the recent path of its root. Each LateUpdate, the root position is fed
 * to a trajectory recorder, and each bone is placed where that path lies at the bone's distance
 * along the chain. init measures those distances once and resets the trajectory, as does every end
 * of a U-turn. How far the path overrides the animated pose eases toward a speed-based weight. It
 * drops to zero at once while turning, climbing, stuck or falling endlessly.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	/// <summary>
	/// Produces a standard bone chain that is affected by animation (via a trajectory) but retains some level of hanging physics.
	/// </summary>
	public abstract class TailPhysics : BaseMonoBehaviour {
		//Class members.
		class BoneData {
			public float dist;
			public float length;
			/// <summary>
			/// d0 and d1 are where this bone starts and ends, measured along the chain from the
			/// root.
			/// </summary>
			public float d0 { get { return dist; } }
			public float d1 { get { return dist + length; } }
		}

		//Editor.
		/// <summary>Plots the blend weight against the player speed.</summary>
		[Tooltip("Plots the blend weight against the player speed.")]
		public AnimationCurve weightCurve = AnimationCurveExt.linear01();
		public PatchAnimation.PuppetBone[] bones = null;
		public PlayerController player = null;
		public float trajectorySampleLength = 0.1f;
		public float trajectoryLengthPadding = 1f;

		//Members.
		readonly TrajectoryRecorder trajectory = new TrajectoryRecorder();
		BoneData[] boneDatas = null;
		int boneCount;
		float trajectoryLength;

		//Helpers.
		Transform trajectoryRoot { get { return bones[0].transform; } }

		float targetWeight;
		public float weightTransitionDelay = 0.25f;
		float finalWeight;

		//Events.
		protected override void Start() {
			base.Start();
			init();
		}

		protected override void LateUpdate() {
			base.LateUpdate();
			if (Manager.main.isTimeFrozen) return;
			update();
		}

		//Methods.
		void init() {
			boneCount = bones.Length;
			boneDatas = new BoneData[boneCount];
			float dist = 0f;
			for (int i = 0; i < boneCount; i++) {
				BoneData b = boneDatas[i] = new BoneData();
				b.dist = dist;
				if (i < boneCount-1) {
					Transform t0 = bones[i].transform, t1 = bones[i+1].transform;
					// Measured from positions at Start, so later changes in spacing are not picked
					// up.
					b.length = (t1.position - t0.position).magnitude;
				}
				else {
					// The last bone has no next bone to measure to.
					b.length = bones[i].boneLength;
				}
				dist += b.length;
			}
			// For example, three bones 0.5 apart with a last boneLength of 0.3 give distances 0,
			// 0.5, 1.0 and a total of 1.3.
			trajectoryLength = dist;
			initTrajectory();
			player.onEndUTurn += initTrajectory;
		}

		void initTrajectory() {
			Vector2 dir = player.visual.TransformVector(Vector3.right).normalized;
			trajectory.init(trajectoryLength+trajectoryLengthPadding, trajectorySampleLength, trajectoryRoot.position, dir);
		}

		void update() {
			float speed = player.parameters.normalized2DSpeed.x;

			trajectory.offset(player.fixtureDelta);
			trajectory.update(trajectoryRoot.position2d());

			// The trajectory was already updated, so the path keeps recording even when this check
			// returns.
			if (!speed.isValid()) return;

			if (player.isUTurning || player.isClimbing || player.stuckOnPlatform || player.parameters.isInfiniteFalling) {
				targetWeight = 0f;
				finalWeight = 0f;
			}
			else {
				targetWeight = speed.approx(0f) ? 0f : Mathf.Clamp01(weightCurve.Evaluate(speed));
				// Closes the fraction deltaTime/weightTransitionDelay of the gap each frame. At 60
				// fps with a delay of 0.25, that is about 6.7% per frame.
				finalWeight += (targetWeight - finalWeight) * (Time.deltaTime / weightTransitionDelay);
			}
			
			for (int i = 0; i < boneCount; i++) {
				BoneData b = boneDatas[i];
				Transform t = bones[i].transform, parent = t.parent;
				Vector2 p0 = trajectory.getPos(b.d0), p1 = trajectory.getPos(b.d1);
				// Moved into parent space so they blend with localPosition.
				p0 = parent.InverseTransformPoint(p0);
				p1 = parent.InverseTransformPoint(p1);
				Vector2 dir = (p1-p0).normalized;
				p0 = Vector3.Lerp(t.localPosition, p0, finalWeight);
				dir = Vector3.Slerp(t.localRight(), dir, finalWeight);

				t.localPosition2d(p0);
				t.localRight(dir);
			}
		}
	}
}
