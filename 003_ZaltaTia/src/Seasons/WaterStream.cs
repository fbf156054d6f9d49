/*
 * Moves a collider up and down between two offsets as a rain-tree target adds or removes water.
 * Every frame it also swaps the collider's game material, using ice in winter and water otherwise.
 * addWater and removeWater only set the state. Update then advances t by deltaTime/duration, eases
 * it through a curve and places the collider, and it settles at Low or High once the eased value
 * reaches 0 or 1. Start must run first, because it builds the curve and the reciprocal duration
 * and snaps the collider to the low level.
 */
using Swing.Geometry;

using UnityEngine;



namespace ZaltaTia.Seasons {

	public abstract class Waterstream : BaseMonoBehaviour, IRainTreeTarget {

		[SerializeField]

		private CarpetCollider collider;

		[SerializeField, Asset]

		private GameMaterial iceGameMaterial;

		[SerializeField, Asset]

		private GameMaterial waterGameMaterial;



		[Tooltip("Time in second to reach low or high level")]

		public float duration = 3;



		[SerializeField]

		private Vector2 minMaxWaterLevelOffset = new();



		private AnimationCurve curve;



		private float t;

		/// <summary>
		/// Reciprocal of duration, computed once in initState, so changing duration afterwards has
		/// no effect on speed.
		/// </summary>
		private float oneOverDuration;



		private enum State {

			Invalid,

			Low,

			Increasing,

			Decreasing,

			High

		}



		private State state;



		protected override void Start() {

			dummy_Start();



			initState();

		}



		protected override void Update() {

			dummy_Update();



			updateGameMaterial();

			updateState();

		}



		private void initState() {

			curve = AnimationCurve.EaseInOut(0,0,1,1);

			oneOverDuration = 1.0f / duration;

			forceLow();

		}



		private void forceLow() {

			state = State.Low;

			t = 0;

			applyCursor(t);

		}



		private void forceHigh() {

			state = State.High;

			t = 1;

			applyCursor(t);

		}



		private void updateGameMaterial() {

			collider.gameMaterial = SeasonExtensions.isWinter(Manager.seasons.season) ? iceGameMaterial : waterGameMaterial;

		}



		private void updateState() {

			switch(state) {

				case State.Increasing:

				case State.Decreasing: {

					var dt = Time.deltaTime;

					var sign = state == State.Increasing ? dt : -dt;

					// With duration 3 and a 60 fps frame (dt about 0.0167), t moves by about
					// 0.0056 per frame, so a full rise takes about three seconds.
					var tDt = sign * oneOverDuration;

					t += tDt;



					var tcurve = curve.Evaluate(t);

					// Snapping resets t to exactly 0 or 1, so t never keeps running past the ends
					// of the curve.
					if(tcurve <= 0.0f ) {

						forceLow();

						return;

					}



					if(tcurve >= 1.0f ) {

						forceHigh();

						return;

					}



					applyCursor(tcurve);

				}



				break;



				case State.Low:

				case State.High:

					break;



				default:

					throw new System.ArgumentOutOfRangeException();

			}

		}



		private void applyCursor(float _t) {

			// x is the low offset and y the high one, both relative to this transform; with (-2,
			// 1), a cursor of 0.5 puts the collider at -0.5.
			var yHeight = Mathf.Lerp(minMaxWaterLevelOffset.x, minMaxWaterLevelOffset.y, _t);

			collider.transform.position = this.transform.position + new Vector3(0, yHeight, 0);

		}



		bool IRainTreeTarget.canAddWater => state != State.High;



		bool IRainTreeTarget.canRemoveWater => state != State.Low;



		void IRainTreeTarget.addWater() {

			state = State.Increasing;

		}



		void IRainTreeTarget.removeWater() {

			state = State.Decreasing;

		}



		bool IRainTreeTarget.hasMultiLevel => false;

		int IRainTreeTarget.startingLevel => 0;

		Transform IRainTreeTarget.collisionPlane => this.transform;



		bool IRainTreeTarget.levelChangeInProgress() {

			return state == State.Decreasing || state == State.Increasing;

		}



		int IRainTreeTarget.currentLevel {

			get {

				// Only a settled High state reports level 1; a level that is still rising or
				// falling reports 0.
				if(state == State.High) {

					return 1;

				}



				return 0;

			}

		}

	}

}
