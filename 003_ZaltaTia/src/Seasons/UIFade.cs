/*
 * Drives a full-screen overlay whose Image children share one alpha. fadeOut takes it from clear
 * to opaque and fadeIn from opaque to clear, either over time in a coroutine or step by step
 * through the manual methods. Visibility and alpha are static, so all instances share them, and
 * each newly awakened instance reapplies the last state to its own root and images. fadeInOnStart
 * stores a one-shot request in static data that the next Start consumes. The fadingIn and
 * fadingOut flags are what fadeOutAndIn polls to chain its two phases.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace ZaltaTia.Seasons
{
    public abstract class UIFade : BaseMonoBehaviour
    {
        public          GameObject  root;

        public  Transform       logo;

        public delegate void    OnFadeDoneCallback();

        /// <summary>
        /// Static so the state outlives any one instance; Awake copies it back onto the new root
        /// and images.
        /// </summary>
        static bool visible;
        static float    alpha;

        #region Public Interface

        /// <summary>
        /// True only while the overlay is shown at full coverage, e.g. after a finished or instant
        /// fadeOut.
        /// </summary>
        public bool     fadeOpaque { get { return visible && alpha >= 1; } }
        public float    fadeFactor { get { return alpha; } }

        #endregion

        #region Body

        Image[]      images;

        /// <summary>
        /// Activating root is separate from alpha; a fade-in ends by deactivating it so the overlay
        /// no longer covers anything.
        /// </summary>
        void        setVisible(bool _visible)
        {
            visible = _visible;

            root.SetActive(visible);
        }

        void        setAlpha(float _alpha)
        {
            alpha = _alpha;

            // images is filled in Awake, so this must not run before Awake.
            foreach (Image img in images)
                img.color = img.color.a(_alpha);
        }

        #endregion

        #region Callbacks

        protected override void Awake()
        {
            base.Awake();

            // Passing true includes inactive children, so images under a disabled root are still
            // tracked.
            images = getComponentsInChildren<Image>(true);

            setVisible(visible);
            setAlpha(alpha);
        }

        struct                  FadeInOnStart
        {
            public bool     enabled;
            public float    time;
            public bool     smooth;
        }

        static FadeInOnStart    fadeOnStart;

        protected override void Start()
        {
            base.Start();

            if (fadeOnStart.enabled)
            {
                // Cleared before fading so the Start of a later instance does not replay the same
                // request.
                fadeOnStart.enabled = false;
                fadeIn(fadeOnStart.time, fadeOnStart.smooth);
            }
        }

        #endregion

        #region Public Interface

        public void                 fadeInOnStart(float _time = -1f, bool _smooth = true)
        {
            fadeOnStart.enabled = true;
            fadeOnStart.time = _time;
            fadeOnStart.smooth = _smooth;
        }

        public void                 fadeIn(float _time = -1, bool _smooth = true, OnFadeDoneCallback _callback = null, bool _displayLogo = false)
        {
            // Zero or negative time snaps straight to clear and hidden, without invoking _callback
            // or touching the logo.
            if (_time <= 0)
            {
                setAlpha(0);
                setVisible(false);
                return;
            }

            StartCoroutine(fade(true, _time, _smooth, _callback, _displayLogo));
        }

        public void                 fadeOut(float _time = -1, bool _smooth = true, OnFadeDoneCallback _callback = null, bool _displayLogo = false)
        {
            // Zero or negative time snaps straight to fully covered and shown, without invoking
            // _callback.
            if (_time <= 0)
            {
                setAlpha(1);
                setVisible(true);
                return;
            }

            StartCoroutine(fade(false, _time, _smooth, _callback, _displayLogo));
        }

        public void                 fadeOutAndIn(float _outTime = -1, float _inTime = -1, bool _smooth = true, OnFadeDoneCallback _outCallback = null, OnFadeDoneCallback _inCallback = null, bool _displayLogo = false)
        {
            StartCoroutine(fadeOutAndInCoroutine(_outTime, _inTime, _smooth, _outCallback, _inCallback, _displayLogo));
        }

        public bool     fadingIn { get; private set; }
        public bool     fadingOut { get; private set; }
        public bool     fading { get { return fadingIn || fadingOut; } }

        #endregion

        #region Body

        IEnumerator                 fadeOutAndInCoroutine(float _outTime, float _inTime, bool _smooth, OnFadeDoneCallback _outCallback, OnFadeDoneCallback _inCallback, bool _displayLogo)
        {
            // fadeOut's coroutine runs synchronously up to its first yield and sets fadingOut, so
            // the loop below really waits; an instant fadeOut leaves fading false and fadeIn
            // follows at once.
            fadeOut(_outTime, _smooth, _outCallback, _displayLogo);

            while (fading)
                yield return Wait.forNextFrame;

            fadeIn(_inTime, _smooth, _inCallback, _displayLogo);
        }

        IEnumerator                 fade(bool _fadeIn, float _time, bool _smooth, OnFadeDoneCallback _callback, bool _displayLogo)
        {
            setVisible(true);
            displayLogo(_displayLogo);

            float   timeLeft = _time;
            bool    done = false;

            fadingIn = _fadeIn;
            fadingOut = !_fadeIn;

            while (!done)
            {
                // The first frame already subtracts deltaTime, so alpha never starts exactly at
                // its endpoint.
                timeLeft -= Time.deltaTime;

                if (timeLeft < 0)
                {
                    timeLeft = 0;
                    done = true;
                }

                // Fraction of time left: with _time 2 and deltaTime 0.5, one frame gives timeLeft
                // 1.5 and t 0.75, so a fade-in shows 0.75 and a fade-out 0.25 before smoothing;
                // the last frame clamps timeLeft to 0, ending at alpha 0 for fade-in and 1 for
                // fade-out.
                float   t = timeLeft / _time;

                if (!_fadeIn)
                    t = 1 - t;

                if (_smooth)
                    t = MathfExt.smooth(t);

                setAlpha(t);

                yield return null;
            }

            fadingIn = false;
            fadingOut = false;

            // Only a fade-in hides root; after a fade-out the overlay stays shown and opaque.
            if (_fadeIn)
                setVisible(false);

            // Runs after the flags are cleared, so the callback can start another fade.
            if (_callback != null)
                _callback();
        }

        #endregion

        #region Manual Interface

        /// <summary>
        /// Manual variants let the caller supply progress; call Start, then Update, then Stop,
        /// since the fading flags are cleared only in Stop.
        /// </summary>
        public void                 fadeOutManualStart()
        {
            fadingOut = true;
            setAlpha(0);
            setVisible(true);
            displayLogo(false);
        }

        /// <summary>
        /// _t from 0 to 1 drives alpha from clear to covered through MathfExt.smooth.
        /// </summary>
        public void                 fadeOutManualUpdate(float _t)
        {
            setAlpha(MathfExt.smooth(_t));
        }

        public void                 fadeOutManualStop(bool _keepActive)
        {
            fadingOut = false;

            if (!_keepActive)
                setVisible(false);
        }

        public void                 fadeInManualStart()
        {
            fadingIn = true;
            setAlpha(1);
            setVisible(true);
            displayLogo(false);
        }

        public void                 fadeInManualUpdate(float _t)
        {
            // Inverted so _t 0 gives full coverage and _t 1 clears.
            setAlpha(MathfExt.smooth(1 - _t));
        }

        public void                 fadeInManualStop()
        {
            fadingIn = false;
            setVisible(false);
        }

        #endregion

        #region Utils

        void                        displayLogo(bool _display)
        {
            // Falls back to a child named "logo" under root and caches it in the field; if neither
            // exists, the logo is left alone.
            if (!logo)
                logo = root.transform.Find("logo");

            if (logo)
                logo.gameObject.SetActive(_display);
        }

        #endregion
    }
}
