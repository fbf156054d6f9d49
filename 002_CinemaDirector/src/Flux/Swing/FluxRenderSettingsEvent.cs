/*
 * Drives a RenderSettingsZone's blendWeight from a curve over the event's length, unless the
 * weight is animated instead. On stop or finish it deactivates the zone's object, unless
 * keepSettingsActiveOnStop is set.
 */
using Flux;
using UnityEngine;
using ZaltaTia.Seasons;

namespace Flux.Swing
{
	[FEvent("Swing/Render Settings")]
	public class FluxRenderSettingsEvent : FEvent
	{
		public bool useAnimatedBlendCursor;

		public RenderSettingsZone renderSettinZone;

		public bool keepSettingsActiveOnStop;

		public AnimationCurve blendCursor = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		protected override void OnInit()
		{
			base.OnInit();
			if (!renderSettinZone)
			{
				renderSettinZone = Owner.GetComponentInChildren<RenderSettingsZone>();
			}
		}

		protected override void OnUpdateEvent(float timeSinceTrigger)
		{
			// When useAnimatedBlendCursor is set, blendWeight is left as is. The default curve
			// eases from 0 to 1, so halfway gives 0.5.
			if (!useAnimatedBlendCursor)
			{
				float t = timeSinceTrigger / base.LengthTime;
				float blendWeight = blendCursor.Evaluate(t);
				renderSettinZone.blendWeight = blendWeight;
			}
		}

		protected override void OnFinish()
		{
			base.OnFinish();
			if (!keepSettingsActiveOnStop)
			{
				renderSettinZone.gameObject.SetActive(value: false);
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			if (!keepSettingsActiveOnStop)
			{
				renderSettinZone.gameObject.SetActive(value: false);
			}
		}
	}
}
