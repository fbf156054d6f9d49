/*
 * Shakes the shared cutscene camera while the event runs. Each update picks a random offset within
 * the amplitude, scales it by a power value, and writes it to the camera's cutsceneShakeOffset.
 * Amplitude and power come either from the inspector fields or from a helper found under the owner
 * at init. Stop and finish set the offset back to zero when the camera is present.
 */
using Flux;
using Swing;
using UnityEngine;

namespace Flux.Swing
{
	[FEvent("Swing/Camera Shake")]
	public class FluxCameraShakeEvent : FEvent
	{
		public bool useAnimatedAmplitude;

		[global::ZaltaTia.DependsOn("useAnimatedAmplitude", global::ZaltaTia.DependsOnAttribute.Mode.True, true, false)]
		public Vector2 amplitude;

		public bool useAnimatedPower;
		public FluxCameraAnimationHelper animationHelper;

		[global::ZaltaTia.DependsOn("useAnimatedPower", global::ZaltaTia.DependsOnAttribute.Mode.True, true, false)]
		public AnimationCurve powerCurve = AnimationCurve.EaseInOut(0f, 1f, 0f, 1f);

		private bool checkManager()
		{
			if (!global::ZaltaTia.Seasons.Manager.camera)
			{
				return false;
			}
			return true;
		}

		protected override void OnInit()
		{
			base.OnInit();
			// The lookup happens only when an animated option is on and no helper was assigned in
			// the inspector.
			if (!animationHelper && (useAnimatedAmplitude || useAnimatedPower))
			{
				animationHelper = Owner.GetComponentInChildren<FluxCameraAnimationHelper>();
			}
		}

		protected override void OnUpdateEvent(float timeSinceTrigger)
		{
			base.OnUpdateEvent(timeSinceTrigger);
			if (checkManager())
			{
				playCamShake(timeSinceTrigger);
			}
		}

		private void playCamShake(float _timeSinceTrigger)
		{
			// t runs from 0 to 1 across the event. For example, 0.5 s into a 2 s event gives 0.5
			// for the power curve.
			float t = _timeSinceTrigger / base.LengthTime;
			float num = (useAnimatedPower ? animationHelper.animatedShakePower : powerCurve.Evaluate(t));
			Vector2 vector = (useAnimatedAmplitude ? animationHelper.animatedShakeAmplitude : amplitude);
			global::ZaltaTia.Seasons.Manager.camera.cutsceneShakeOffset = new Vector2(Random.Range(0f - vector.x, vector.x) * num, Random.Range(0f - vector.y, vector.y) * num);
		}

		protected override void OnStop()
		{
			base.OnStop();
			if (checkManager())
			{
				global::ZaltaTia.Seasons.Manager.camera.cutsceneShakeOffset = Vector2.zero;
			}
		}

		protected override void OnFinish()
		{
			base.OnFinish();
			if (checkManager())
			{
				global::ZaltaTia.Seasons.Manager.camera.cutsceneShakeOffset = Vector2.zero;
			}
		}
	}
}
