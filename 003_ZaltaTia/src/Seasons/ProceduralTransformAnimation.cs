/*
 * Animates the transform in code with coroutines chosen by the rotation and scale modes. Enabling
 * starts them and disabling stops them all. Rotation either spins the z angle steadily or jumps it
 * to random angles. Scale follows one curve per axis. Mode values without a case, such as Static,
 * start nothing and leave that property untouched.
 */
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons {
	public abstract class ProceduralTransformAnimation : BaseMonoBehaviour {
		//Types.
		public enum Mode {
			Static,
			RandomTwitchyOverTime,
			ContinuousOverTime,
			ContinuousCurveOverTime
		}

		//Editor.
		public Mode rotation = Mode.Static;
		public float rotationSpeed = 1.0f;
		/// <summary>
		/// Persists across disabling, so a steady spin resumes from its last angle. Only z changes,
		/// so x and y are written as zero.
		/// </summary>
		Vector3 eulerAngle = Vector3.zero;

		public Mode scale = Mode.Static;
		public Vector2 scaleSpeed = Vector2.one;
		public Vector2 minMaxScale = Vector2.one;
		public AnimationCurve xScaleCurve = null;
		public AnimationCurve yScaleCurve = null;
		public Vector2 scaleTimeOffset = Vector2.zero;
		Vector2 scaleTime = Vector2.zero;

		Vector3 localScale = Vector3.one;

		//Events.
		protected override void OnEnable() {
			base.OnEnable();
			launchCoroutines();
		}

		protected override void OnDisable() {
			base.OnDisable();
			StopAllCoroutines();
		}

		//Methods.
		void launchCoroutines() {
			if (!enabled) return;
			switch (rotation) {
				case Mode.ContinuousOverTime:
					StartCoroutine(rotationContinuousOverTime());
					break;
				case Mode.RandomTwitchyOverTime:
					StartCoroutine(rotationRandomTwitchyOverTime());
					break;
			}
			switch (scale) {
				case Mode.ContinuousCurveOverTime:
					StartCoroutine(scaleContinuousCurveOverTime());
					break;
			}
		}

		//Coroutines.
		IEnumerator scaleContinuousCurveOverTime() {
			while (true) {
				scaleTime.x += Time.deltaTime * scaleSpeed.x;
				scaleTime.y += Time.deltaTime * scaleSpeed.y;
				// The curve value blends between minMaxScale.x (minimum) and minMaxScale.y
				// (maximum). For example, a value of 0.5 with a range of (1, 2) gives 1.5. Both
				// axes share this range, and z stays 1.
				localScale.x = Mathf.Lerp(minMaxScale.x, minMaxScale.y, xScaleCurve.Evaluate(scaleTime.x + scaleTimeOffset.x));
				localScale.y = Mathf.Lerp(minMaxScale.x, minMaxScale.y, yScaleCurve.Evaluate(scaleTime.y + scaleTimeOffset.y));
				transform.localScale = localScale;
				yield return null;
			}
		}

		IEnumerator rotationContinuousOverTime() {
			while (true) {
				// rotationSpeed is in degrees per second here. At 90 and 60 fps, the angle grows
				// by 1.5 each frame.
				eulerAngle.z += Time.deltaTime * rotationSpeed;
				transform.eulerAngles = eulerAngle;
				yield return null;
			}
		}

		IEnumerator rotationRandomTwitchyOverTime() {
			while (true) {
				eulerAngle.z = Mathf.Lerp(0f, 360f, UnityEngine.Random.value);
				transform.eulerAngles = eulerAngle;
				// Here rotationSpeed is the wait between jumps, not a speed.
				yield return Wait.forSeconds(rotationSpeed);
			}
		}
	}
}
