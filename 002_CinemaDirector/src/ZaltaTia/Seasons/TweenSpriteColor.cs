/*
 * Tweens the owner's SpriteRenderer color over the event's length, by default from transparent
 * white to white. When stopped, it restores the color captured at init. With alphaOnly set, the
 * result is built from initColor and only the tween's alpha.
 */
using Flux;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[FEvent("Renderer/Tween Sprite Color")]
	public class TweenSpriteColor : FEvent
	{
		public FTweenColor tween = new FTweenColor(new Color(1f, 1f, 1f, 0f), Color.white);

		public bool alphaOnly;

		private SpriteRenderer spriteRenderer;

		private Color initColor;

		protected override void OnInit()
		{
			base.OnInit();
			if (!spriteRenderer)
			{
				spriteRenderer = base.Owner.GetComponent<SpriteRenderer>();
			}
			initColor = spriteRenderer.color;
		}

		protected override void OnStop()
		{
			base.OnStop();
			spriteRenderer.color = initColor;
		}

		protected override void OnUpdateEvent(float timeSinceTrigger)
		{
			base.OnUpdateEvent(timeSinceTrigger);
			// For example, 1 s into a 4 s event samples the tween at 0.25.
			float normalizedTime = timeSinceTrigger / base.LengthTime;
			Color value = tween.GetValue(normalizedTime);
			spriteRenderer.color = ((!alphaOnly) ? value : initColor.a(value.a));
		}
	}
}
