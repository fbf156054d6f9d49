/*
 * A sprite icon for one season that, every frame, eases its color, alpha and scale toward targets
 * and bobs around a fixed local position with Perlin noise. `init` must run first: it hides the
 * icon, resets all blends, places it and seeds the noise. `updateSelect` sets the scale and color
 * targets. `tryShow` and `hide` set the alpha target and toggle the renderer.
 */
using UnityEngine;
using ZaltaTia;
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class SeasonsOrbIcon : BaseMonoBehaviour
	{
		/// <summary>
		/// HDR picker, so the selected color can exceed 1 for glow.
		/// </summary>
		[ColorUsage(true, true, 0f, 10f, 0f, 10f)]
		public Color selectedColor = Color.white;
		public Color unselectedColor = Color.white;

		static readonly Vector3 selectedScale = Vector3.one;
		static readonly Vector3 unselectedScale = new Vector3(0.5f, 0.5f, 0.5f);

		public Season season;

		public SpriteRenderer sprite;

		private Vector3 localPosition;

		private Vector3 targetScale;
		private float targetColorLerp;
		private float colorLerp;
		private float alpha;
		private float targetAlpha;

		private PerlinUtility.Param perlinParam;

		public void init(Vector3 _localPos, Transform _sortingTransform)
		{
			hide(true);
			targetScale = unselectedScale;
			colorLerp = targetColorLerp = 0;
			localPosition = _localPos;
			gameObject.transform.localPosition = localPosition;
			sprite.transform.localScale = targetScale;
			sprite.color = unselectedColor.a(0);
			alpha = targetAlpha = 0;

			// The offset depends on the icon's position so icons don't bob in sync. For example,
			// local position (1, 2) gives offset (-100, 200).
			perlinParam = new PerlinUtility.Param()
			{
				amplitude = new Vector2(0.1f, 0.1f),
				offset = new Vector2(-100 * _localPos.x, 100 * _localPos.y),
				speed = new Vector2(0.2f, 0.5f),
			};
			var renderObject = sprite.GetComponent<RenderObject>();
			renderObject.sortingTransform = _sortingTransform;
		}

		public void updateSelect(Season _season)
		{
			bool selecteSeason = _season == season;
			targetScale = selecteSeason ? selectedScale : unselectedScale;
			targetColorLerp = selecteSeason ? 1 : 0;
		}

		public void tryShow(SeasonMask _seasonMask)
		{
			var show = _seasonMask.hasFlag(season);
			sprite.enabled = show;
			targetAlpha = show ? 1 : 0;
		}

		/// <summary>
		/// The renderer is disabled at once, so no fade-out is visible even though the alpha target
		/// drops to 0.
		/// </summary>
		public void hide(bool _instant = false)
		{
			sprite.enabled = false;
			targetAlpha = 0;
		}

		protected override void Update()
		{
			base.Update();
			float dt = Time.deltaTime;
			colorLerp = Math2d.interpolateTo(colorLerp, targetColorLerp, dt, 5);
			alpha = Math2d.interpolateTo(alpha, targetAlpha, dt, 2);
			sprite.color = Color.Lerp(unselectedColor, selectedColor, colorLerp).a(alpha);
			var currentScale = sprite.transform.localScale;
			currentScale = Math2d.interpolateTo(currentScale, targetScale, dt, 5);
			sprite.transform.localScale = currentScale;

			// Real time keeps the bobbing going when the game's time scale is paused or slowed.
			transform.localPosition = localPosition + PerlinUtility.generate2d(perlinParam, Time.realtimeSinceStartup, 1);
		}
    }
}
