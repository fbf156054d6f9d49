using System;
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The screen fade, shown by one UIFadeEffect per look. As with UIFade, a non-positive time
    /// snaps at once without calling back. A new fade replaces the running one from the current
    /// alpha. While locked, fade requests are ignored.
    /// </summary>
    public abstract class UIFadeAnimated : BaseMonoBehaviour
    {
        public UIFadeEffect[]   effects;

        public bool             locked;

        #region Public Interface

        /// <summary>
        /// True only when the screen is fully covered.
        /// </summary>
        public bool     fadeOpaque { get { return alpha >= 1; } }
        public bool     fadingIn { get; private set; }
        public bool     fadingOut { get; private set; }
        public bool     fading { get { return fadingIn || fadingOut; } }
        /// <summary>
        /// As given by the last fade request: whoever asked ends the covered screen itself.
        /// </summary>
        public bool     manualSkip { get; private set; }

        public Coroutine            fadeIn(float _time = -1, bool _smooth = true, Action _callback = null, bool manualSkip = false, UIFadeEffect.Type effectType = UIFadeEffect.Type.BlackFade)
        {
            return fade(true, _time, _smooth, _callback, manualSkip, effectType);
        }

        public Coroutine            fadeOut(float _time = -1, bool _smooth = true, Action _callback = null, bool manualSkip = false, UIFadeEffect.Type effectType = UIFadeEffect.Type.BlackFade)
        {
            return fade(false, _time, _smooth, _callback, manualSkip, effectType);
        }

        #endregion

        #region Body

        float       alpha;
        UIFadeEffect.Type effectType;
        Coroutine   routine;

        Coroutine                   fade(bool _fadeIn, float _time, bool _smooth, Action _callback, bool _manualSkip, UIFadeEffect.Type _effectType)
        {
            if (locked)
                return null;

            if (routine != null)
                StopCoroutine(routine);
            routine = null;
            fadingIn = false;
            fadingOut = false;

            manualSkip = _manualSkip;
            effectType = _effectType;

            if (_time <= 0)
            {
                setAlpha(_fadeIn ? 0 : 1);
                return null;
            }

            routine = StartCoroutine(fadeCoroutine(_fadeIn, _time, _smooth, _callback));
            return routine;
        }

        IEnumerator                 fadeCoroutine(bool _fadeIn, float _time, bool _smooth, Action _callback)
        {
            fadingIn = _fadeIn;
            fadingOut = !_fadeIn;

            // Starts from the current alpha, so taking over a running fade does not jump.
            float   t = _fadeIn ? 1 - alpha : alpha;

            while (t < 1)
            {
                yield return Wait.forNextFrame;

                t = Mathf.Min(1, t + Time.deltaTime / _time);
                float   eased = _smooth ? MathfExt.smooth(t) : t;
                setAlpha(_fadeIn ? 1 - eased : eased);
            }

            fadingIn = false;
            fadingOut = false;
            routine = null;

            if (_callback != null)
                _callback();
        }

        void                        setAlpha(float _alpha)
        {
            alpha = _alpha;

            // Only the effect of the requested look shows; the others are cleared.
            foreach (UIFadeEffect effect in effects)
                effect.apply(effect.type == effectType ? alpha : 0);
        }

        #endregion
    }
}
