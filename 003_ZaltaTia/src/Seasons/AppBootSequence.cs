/*
 * Runs the start-up screen flow for a menu scene. Start launches one coroutine that hides the
 * title menu and message panel, runs the splash step, then turns the title menu on. Splashes play
 * only on the first boot in the process, because a static flag stays set afterwards. Timed display
 * is built from nested coroutines: display fades a graphic in, holds it, and fades it out, and
 * each fade lerps only the alpha of the graphic's color, frame by frame.
 */
using System.Collections;
using InControl;
using ZaltaTia;
using UnityEngine;
using UnityEngine.UI;
using Swing;
using Math2d = Swing.Math2d;

namespace ZaltaTia.Seasons
{
    public abstract class AppBootSequence : BaseMonoBehaviour
    {
        #region UI

        /// <summary>
        /// Final alpha of the background mask behind the title menu. It is reached by a one-second
        /// fade after splashes, or set at once when splashes are skipped.
        /// </summary>
        [RangeAttribute(0,1)]
		public float backgroundMaskAlphaWhenMenuIsVisible = 0.5f;

        #endregion

        #region Main Methods

        protected override void Start()
        {
            dummy_Start();
            // The sequence waits on each nested coroutine in turn, so the splash step always
            // finishes before the title menu appears.
            StartCoroutine(bootSequence());
        }

        IEnumerator bootSequence()
        {
            titleMenu.gameObject.SetActive(false);
            panelMessage.SetActive(false);

            yield return StartCoroutine(displaySplashScreens());
            yield return StartCoroutine(loadMainMenu());
        }

        #region Splash Screen

        [InterfaceAttribute(typeof(ICutscene))]
        public MonoBehaviour m_splashCutscene;
        /// <summary>
        /// The cast relies on the attribute limiting the field to ICutscene implementers; with
        /// nothing assigned it yields null and the graphic splashes are used instead.
        /// </summary>
        ICutscene splashCutscene { get { return (ICutscene)m_splashCutscene; } }
        /// <summary>
        /// Static, so it survives scene reloads within the process; a later boot skips the splash
        /// and just sets the mask alpha.
        /// </summary>
        public static bool splashScreenShown;


		public BoolAvailability showSplashScreen;
        public Graphic[] splashImages;

        IEnumerator displaySplashScreens()
        {
            // The flag is read and set before any yield, so a second sequence started meanwhile
            // also skips splashes.
            bool show = splashScreenShown == false;
            splashScreenShown = true;

			foreach(var g in splashImages) g.gameObject.SetActive(false);

			if(show)
			{
				// Scene and mask are hidden so the splashes play alone; both are turned back on
				// after the splash step.
				backgroundScene.gameObject.SetActive(false);
				backgroundMask.gameObject.SetActive(false);

            	if(splashCutscene != null) {
                	splashCutscene.play();
                	while(splashCutscene.isPlaying) yield return Wait.forNextFrame;
					Manager.ui.fade.fadeIn(2.0f, true);
            	} else {

                	foreach(var g in splashImages)
                	{
						g.gameObject.SetActive(true);
						// A graphic carrying a UIVideoPlayer stays up for as long as its video
						// plays. Any other graphic gets 3 s: a 0.5 s fade in, a 2 s hold and a 0.5
						// s fade out.
						var vid = g.GetComponent<UIVideoPlayer>();
						if(vid)
						{
							// One frame passes before isPlaying is first checked.
							yield return Wait.forNextFrame;
							while(vid.video.isPlaying) yield return Wait.forNextFrame;
						}
						else yield return display(g, 3.0f, 0.5f, 0.5f);

						g.gameObject.SetActive(false);
                	}
            	}
			}

			backgroundScene.gameObject.SetActive(true);
			backgroundMask.gameObject.SetActive(true);

			if(show)
			{
				// Fades the mask from opaque to the menu alpha over one second; it is not waited
				// on, so the title menu appears while it runs.
				fade(backgroundMask, 1, backgroundMaskAlphaWhenMenuIsVisible, 1);
			}
			else
			{
				backgroundMask.color = backgroundMask.color.a(backgroundMaskAlphaWhenMenuIsVisible);
			}
        }

        #endregion

        string getEntry(string _id)
        {
            // The id is looked up under the menu/ prefix, e.g. pressStart becomes menu/pressStart,
            // and only the entry's first line is returned.
            return Manager.data.languageDatabase.getEntry("menu/" + _id).lines[0];
        }

        IEnumerator selectUser()
        {
            // Shows the prompt with no timer, then polls once per frame until a gamepad button is
            // pressed; the welcome text then shows for 1 s with 0.2 s fades.
            displayText(getEntry("pressStart"));
            while(!Manager.platform.updateWaitForUserEngagement()) yield return null;
            yield return displayText(getEntry("welcome") + ", '{0}'!".format(Manager.platform.engagedUser.name), 1f, 0.2f, 0.2f);
        }

        IEnumerator loadMainMenu()
        {
            titleMenu.gameObject.SetActive(true);
            yield break;
        }
        #endregion

        #region Message

        #region Label Methods

        void displayText(string _text)
        {
            labelMessage.text = _text;
            labelMessage.color = labelMessage.color.a(1);
            panelMessage.SetActive(true);
        }

        Coroutine displayText(string _text, float _totalDuration, float _fadeInDuration = 0.2f, float _fadeOutDuration = 0.2f)
        {
            return StartCoroutine(displayTextCoroutine(_text, _totalDuration, _fadeInDuration, _fadeOutDuration));
        }

        /// <summary>
        /// The panel is hidden only after the whole fade-hold-fade display ends.
        /// </summary>
        IEnumerator displayTextCoroutine(string _text, float _totalDuration, float _fadeInDuration = 0.2f, float _fadeOutDuration = 0.2f)
        {
            displayText(_text);
            yield return display(labelMessage, _totalDuration, _fadeInDuration, _fadeOutDuration);
            panelMessage.SetActive(false);
        }

        #endregion

        #region Generic Methods

        Coroutine display(Graphic _graphic, float _totalDuration, float _fadeInDuration = 0.2f, float _fadeOutDuration = 0.2f)
        {
            return StartCoroutine(displayCoroutine(_graphic, _totalDuration, _fadeInDuration, _fadeOutDuration));
        }

        IEnumerator displayCoroutine(Graphic _graphic, float _totalDuration, float _fadeInDuration, float _fadeOutDuration)
        {
            if(_fadeInDuration > 0) yield return fadeIn(_graphic, _fadeInDuration);
            // The hold is whatever the total leaves after both fades; with 1, 0.2 and 0.2 the
            // graphic holds for 0.6 s.
            yield return Wait.forSeconds(_totalDuration - _fadeInDuration - _fadeOutDuration);
            if(_fadeOutDuration > 0) yield return fadeOut(_graphic, _fadeOutDuration);
        }

        #endregion

        #region Graphics

        Coroutine fadeIn(Graphic _graphic, float _fadeInDuration = 0.2f)
        {
            return fade(_graphic, 0, 1, _fadeInDuration);
        }

        Coroutine fadeOut(Graphic _graphic, float _fadeOutDuration = 0.2f)
        {
            return fade(_graphic, 1, 0, _fadeOutDuration);
        }

        Coroutine fade(Graphic _graphic, float _from, float _to, float _fadeDuration)
        {
            return StartCoroutine(fadeCoroutine(_graphic, _from, _to, _fadeDuration));
        }

        IEnumerator fadeCoroutine(Graphic _graphic, float _from, float _to, float _fadeDuration)
        {
            // The color is captured once, so each frame writes it back with only the alpha
            // changed.
            var baseColor = _graphic.color;
            _graphic.color = baseColor.a(_from);

			var endTime = Time.time + _fadeDuration;

			while(Time.time < endTime)
			{
				// t grows from 0 toward 1; with a 2 s fade and 1.5 s left, t is 0.25.
				var t = 1 - (endTime - Time.time) / _fadeDuration;
				var a = Math2d.lerp(_from, _to, t);
				_graphic.color = baseColor.a(a);
				yield return null;
			}

			// The loop stops before t reaches 1 and never runs for a zero duration, so the exact
			// target alpha is set here.
			_graphic.color = baseColor.a(_to);
        }

        #endregion

        #endregion

		#region Scene

		public GameObject backgroundScene;
		public Graphic backgroundMask;

		#endregion
		
		#region UI

		public TitleMenu titleMenu;

		[SerializeField]
		GameObject panelMessage;
		[SerializeField]
		UnityEngine.UI.Text labelMessage;

		#endregion
    }
}
