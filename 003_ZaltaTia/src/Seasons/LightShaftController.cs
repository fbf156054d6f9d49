/*
 * Shows or hides a group of 2D lights and tiled shafts according to the season. When a season
 * transition ends, it fades their alpha and scales root. Start records each element's original
 * colors once, then sets visibility instantly from seasonMask and the current season. Showing
 * activates root first and then runs t from 0 to 1. Hiding runs t back to 0 and deactivates root
 * only at the end.
 */
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class LightShaftController : BaseMonoBehaviour, ISeasonTransitionEndListener
	{
		// data
		public SeasonMask seasonMask = SeasonMask.All;

		public float appearTime = 1f;
		public float appearScale = 1f;

		[VisibleOn(false)] public Light2D[] lights;
		[VisibleOn(false)] public TileableSpriteRenderer[] shafts;

		// LD
		public Transform root;

		// internal
		SeasonColors[] lightsFrontColorInit;
		SeasonColors[] lightsBackColorInit;
		Color[] shaftsColorInit;

		/// <summary>
		/// Starts false, so Start passes _force to apply the first state even when that state is
		/// also hidden.
		/// </summary>
		bool visible;

		protected override void OnEnable()
		{
			base.OnEnable();

			registerCallback();
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			unregisterCallback();
		}

		protected override void Start()
		{
			base.Start();

			initColorInit();
			setVisible(seasonMask.hasFlag(Manager.seasons.season), true, true);
		}

		void registerCallback()
		{
			Manager.seasons.register(this);
		}

		void unregisterCallback()
		{
			Manager.seasons.unregister(this);
		}

		void ISeasonTransitionEndListener.onSeasonTransitionEnd(Season _from, Season _to)
		{
			setVisible(seasonMask.hasFlag(_to));
		}

		void initColorInit()
		{
			if (!lights.isNullOrEmpty())
			{
				// Per-light copies of every season's colors. Their alpha is the full-visibility
				// target that setAlphaLerp scales.
				lightsFrontColorInit = new SeasonColors[lights.Length];
				lightsBackColorInit = new SeasonColors[lights.Length];
				for (int _i = 0; _i < lights.Length; _i++)
				{
					lightsFrontColorInit[_i] = lights[_i].seasonsColorFront;
					lightsBackColorInit[_i] = lights[_i].seasonsColorBack;
				}
			}

			if (!shafts.isNullOrEmpty())
			{
				shaftsColorInit = new Color[shafts.Length];
				for (var _i = 0; _i < shaftsColorInit.Length; _i++)
				{
					shaftsColorInit[_i] = shafts[_i].color;
				}
			}
		}

		void setVisible(bool _visible, bool _instant = false, bool _force = false)
		{
			if (!_force && _visible == visible) return;
			visible = _visible;

			if (_instant)
			{
				updateRootActivation();
				return;
			}

			// A new fade cancels any running one and starts again from the full appearTime,
			// beginning at the fade's end point rather than the current alpha.
			StopAllCoroutines();
			StartCoroutine(visibleCoroutine());
		}

		IEnumerator visibleCoroutine()
		{
			var done = false;
			var time = appearTime;
			var timeLeft = time;

			float scale0 = appearScale;
			float scale1 = 1f;
			var startScale = new Vector3(scale0, scale0, scale0);
			var endScale = new Vector3(scale1, scale1, scale1);

			if (visible)
			{
				updateRootActivation();
			}

			do
			{
				timeLeft -= Time.deltaTime;
				if (timeLeft < 0f)
				{
					timeLeft = 0f;
					done = true;
				}

				// timeLeft/time falls from 1 to 0; with appearTime 1 it is 0.5 after half a
				// second. When showing, t is flipped, so scale goes from appearScale to 1 and
				// alpha goes from 0 up to the original value.
				var t = (timeLeft / time).smooth();
				if (visible)
				{
					t = 1f - t;
				}

				root.localScale = Vector3.Lerp(startScale, endScale, t);

				setAlphaLerp(t);
				yield return null;
			} while (done == false);


			if (!visible)
			{
				updateRootActivation();
			}
		}

		void setAlphaLerp(float _lerp)
		{
			if (!lights.isNullOrEmpty())
			{
				for (var _i = 0; _i < lights.Length; _i++)
				{
					var _light = lights[_i];
					for (int _j = 0, _c = SeasonsExtensions.SEASON_COUNT; _j < _c; _j++)
					{
						var _season = (Season) _j;
						Color _frontColorInit = lightsFrontColorInit[_i][_season];
						Color _backColorInit = lightsBackColorInit[_i][_season];
						var _color = lights[_i].seasonsColorFront[_season];
						var _backColor = lights[_i].seasonsColorBack[_season];

						// Only alpha changes: the current RGB is kept, and the saved alpha is
						// scaled by _lerp for every season.
						_light.seasonsColorFront[_season] = _color.a(Mathf.Lerp(0f, _frontColorInit.a, _lerp));
						_light.seasonsColorBack[_season] = _backColor.a(Mathf.Lerp(0f, _backColorInit.a, _lerp));
					}
				}
			}

			if (!shafts.isNullOrEmpty())
			{
				for (var _i = 0; _i < shaftsColorInit.Length; _i++)
				{
					Color _colorInit = shaftsColorInit[_i];
					shafts[_i].color = shafts[_i].color.a(Mathf.Lerp(0f, _colorInit.a, _lerp));
				}
			}
		}

		void updateRootActivation()
		{
			root.gameObject.SetActive(visible);
		}
	}
}
