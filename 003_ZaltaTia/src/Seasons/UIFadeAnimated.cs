using System;
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// The screen fade. fadeOut runs the opacity up to opaque and fadeIn down to clear, at a rate of
	/// one full fade per duration; a negative duration uses defaultDuration. A new fade replaces the
	/// running one from the current opacity. While locked, fade requests are ignored.
	/// </summary>
	public abstract class UIFadeAnimated : BaseMonoBehaviour
	{
		public UIFadeEffect[] effects;
		public float defaultDuration = 1f;
		public bool locked;

		/// <summary>
		/// True when the last fade went, or is going, to opaque.
		/// </summary>
		public bool fadeOpaque { get; private set; }
		public bool fading { get; private set; }
		public bool fadingOut { get { return fading && fadeOpaque; } }
		/// <summary>
		/// Given by the last fade request: its caller ends the black screen itself.
		/// </summary>
		public bool manualSkip { get; private set; }
		public float opacity { get; private set; }

		private UIFadeEffect.Type effectType;
		private Coroutine routine;

		public Coroutine fadeIn(float _duration = -1f, bool _unscaledTime = false, Action _onDone = null, bool manualSkip = false, UIFadeEffect.Type effectType = UIFadeEffect.Type.BlackFade)
		{
			return fade(false, _duration, _unscaledTime, _onDone, manualSkip, effectType);
		}

		public Coroutine fadeOut(float _duration = -1f, bool _unscaledTime = false, Action _onDone = null, bool manualSkip = false, UIFadeEffect.Type effectType = UIFadeEffect.Type.BlackFade)
		{
			return fade(true, _duration, _unscaledTime, _onDone, manualSkip, effectType);
		}

		private Coroutine fade(bool _opaque, float _duration, bool _unscaledTime, Action _onDone, bool _manualSkip, UIFadeEffect.Type _effectType)
		{
			if (locked)
			{
				return null;
			}
			if (routine != null)
			{
				StopCoroutine(routine);
			}
			fadeOpaque = _opaque;
			manualSkip = _manualSkip;
			effectType = _effectType;
			fading = true;
			routine = StartCoroutine(fadeRoutine(_opaque ? 1f : 0f, _duration < 0f ? defaultDuration : _duration, _unscaledTime, _onDone));
			return routine;
		}

		private IEnumerator fadeRoutine(float _target, float _duration, bool _unscaledTime, Action _onDone)
		{
			while (true)
			{
				float dt = _unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				opacity = _duration > 0f ? Mathf.MoveTowards(opacity, _target, dt / _duration) : _target;
				apply();
				if (opacity == _target)
				{
					break;
				}
				yield return Wait.forNextFrame;
			}
			fading = false;
			if (_onDone != null)
			{
				_onDone();
			}
		}

		private void apply()
		{
			for (int i = 0; i < effects.Length; i++)
			{
				effects[i].apply(effects[i].type == effectType ? opacity : 0f);
			}
		}
	}
}
