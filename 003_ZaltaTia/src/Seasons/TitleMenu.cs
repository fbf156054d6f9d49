/*
 * Runs one menu screen, either the title menu or the in-game pause menu, chosen by isMainMenu.
 * OnEnable registers it with Menu, hides it and defers init to the end of the frame, where init
 * wires the MenuFormTitle to this component's UI references and sound callbacks. Each LateUpdate
 * reads the InControl menu actions to toggle visibility, route back presses into the form and keep
 * the selected element scrolled into view under a cursor. setVisible is the one switch for shown
 * or hidden state: it fades the blur zone and audio, holds in-game input, and pauses the game or
 * plays ambiance. Quit requests during a game are turned into a confirmation page unless doQuit
 * started them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZaltaTia;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using Swing;

namespace ZaltaTia.Seasons {
    public abstract class TitleMenu : BaseMonoBehaviour {
        /// <summary>
        /// Holds the form's navigation; its references and callbacks are only assigned in init.
        /// </summary>
        private readonly MenuFormTitle formTitle = new MenuFormTitle();
        public bool isMainMenu;
        public Text pageTitle;
        public RectTransform formContainer;
        public ScrollRect scrollRect;
        public GameObject loading;
        public Text loadingText;
        public Mask scrollViewMask;
        public Image scrollViewMaskImg;
        public GameObject uiCursor;
        /// <summary>
        /// Added to the selected element's world position to place uiCursor.
        /// </summary>
        public Vector2 uiCorsorOffset;
        public Image logo;
        public Text versionNumber;

        private Image uiCursorImage;

        /// <summary>
        /// Serialized as a MonoBehaviour and read through the cast below, so an assigned object
        /// that does not implement ICutscene makes creditsCutscene throw on access.
        /// </summary>
        [ZaltaTia.Interface(typeof(ICutscene))]
        [Tooltip("The cutscene that will display the credits")]
        [SerializeField]
        private MonoBehaviour m_creditsCutscene;
        public ICutscene creditsCutscene { get { return (ICutscene)this.m_creditsCutscene; } }

        public FeedbackPlayer feedbackPlayer;

        /// <summary>
        /// These three handlers are passed to formTitle in init and only play the matching GUI
        /// feedback.
        /// </summary>
        internal void onElementMove () {
			feedbackPlayer.play (Feedback.bank.gui.move);
        }

        private void onElementSubmit () {
			feedbackPlayer.play (Feedback.bank.gui.confirm);
        }

        private void onElementBack () {
			feedbackPlayer.play (Feedback.bank.gui.back);
        }

        /// <summary>
        /// Frame of the last toggleVisibility call, read by toggleCooldownDone.
        /// </summary>
        int lastToggleFrame = 0;

        /// <summary>
        /// Static and set only by doQuit, so OnApplicationQuit can let that quit through while it
        /// intercepts any other quit during a game.
        /// </summary>
        static bool allowQuit = false;

        /// <summary>
        /// Registers as Menu.title or Menu.ingame and starts hidden; init runs at the end of this
        /// frame rather than now.
        /// </summary>
        protected override void OnEnable () {
            base.OnEnable ();
            if (scrollRect) {
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
            }
            if (uiCursor) {
                uiCursorImage = uiCursor.GetComponent<Image> ();
            }
            if (versionNumber) {
                versionNumber.gameObject.SetActive (false);
            }
            if (isMainMenu) {
                Menu.title = this;
            } else {
                Menu.ingame = this;
            }
            setVisible (false);
            ZaltaTia.Wait.delayEndOfFrame (this, init);
        }

        /// <summary>
        /// Nothing is undone while the application quits; otherwise the input hold is released, and
        /// the in-game menu unpauses so disabling it cannot leave the game paused.
        /// </summary>
        protected override void OnDisable () {
            base.OnDisable ();
            if (Manager.main.isQuitting) {
                return;
            }
            enableInput ();
            if (isMainMenu) {
				feedbackPlayer.stop (Feedback.bank.gui.ambiance);
            } else {
                Manager.main.unpause ();
            }
        }

        bool visible = false;

        /// <summary>
        /// True once more than five frames have passed since the last toggle; a toggle at frame 100
        /// allows another from frame 106, so the press that opened the menu cannot also close it or
        /// act as back.
        /// </summary>
        bool toggleCooldownDone {
            get {
                return Time.frameCount - lastToggleFrame > 5;
            }
        }

        protected override void LateUpdate () {
            base.LateUpdate ();
            if (creditsInProgress) {
                return;
            }
            var inMenuActions = InControl.InputManager.inMenuActions;
            // True only for a visible in-game menu whose game has ended, pauses are being avoided
            // or a loading screen shows; toggleVisibility then hides it.
            bool forceOpen = !isMainMenu
                && visible
                && (!Manager.main.isInGame || Manager.main.avoidPause || Manager.ui.loadingScreen.isVisible);
            // Opening is refused while the loading screen is visible; closing is always allowed.
            bool allowOpen = visible || (!Manager.ui.loadingScreen.isVisible);
            // Besides forceOpen, only the in-game menu toggles here: pause opens it and unpause
            // closes it, both subject to avoidPause, the cooldown and allowOpen.
            if (forceOpen || (!isMainMenu
                               && Manager.main.isInGame
                               && ((!visible && inMenuActions.pause.WasPressed)
                                   || (visible && inMenuActions.unpause.WasPressed))
                               && !Manager.main.avoidPause
                               && toggleCooldownDone
                               && allowOpen != false
                              )) {
                toggleVisibility ();
            }
            if (!visible) {
                return;
            }
            // Navigation input with nothing selected, such as after the selection was cleared,
            // puts focus back on the form.
            if (inMenuActions.twoAxisAction.HasChanged) {
                EventSystem eventSystem = EventSystem.current;
                if (!eventSystem.currentSelectedGameObject) {
                    formTitle.select ();
                }
            }
            if (inMenuActions.back.WasPressed && toggleCooldownDone) {
                // goBack returning true means the form went back a page; otherwise only the
                // in-game menu closes, and the title menu stays up.
                if (formTitle.goBack ()) {
                    feedbackPlayer.play (Feedback.bank.gui.back);
                } else if (!isMainMenu) {
                    setVisible (false);
                }
            }
            formTitle.update ();
            handleUiCursor ();
        }

        /// <summary>
        /// Records the frame first so toggleCooldownDone counts from this toggle.
        /// </summary>
        public void toggleVisibility () {
            lastToggleFrame = Time.frameCount;
            setVisible (!visible);
            if (!visible) {
                // The back sound plays only when the close came from a back press, not from pause
                // input or forceOpen.
                if (InControl.InputManager.inMenuActions.back.WasPressed) {
                    feedbackPlayer.play (Feedback.bank.gui.back);
                }
                // Hiding clears the EventSystem selection so no menu element keeps focus during
                // play.
                formTitle.onHide ();
                EventSystem.current.SetSelectedGameObject (null);
            } else {
                formTitle.onShow ();
                formTitle.select ();
            }
        }

        public static void doQuit () {
            allowQuit = true;
            Application.Quit ();
        }

        /// <summary>
        /// Quitting proceeds from the title menu or when no game screen is active. Otherwise,
        /// unless doQuit set allowQuit, the quit is cancelled, isQuitting is reset and the menu
        /// opens on the quit confirmation page.
        /// </summary>
        protected override void OnApplicationQuit () {
            base.OnApplicationQuit ();
            Manager.main.isQuitting = true;
            if (isMainMenu) {
                return;
            }
            if (Manager.main.gameScreen == GameScreen.None) {
                return;
            }
            if (!allowQuit) {
                Application.CancelQuit ();
                Manager.main.isQuitting = false;
                setVisible (true);
                formTitle.goToConfirmQuit ();
            }
        }

        /// <summary>
        /// Runs only with a selected RectTransform: scrolls it into view, then moves uiCursor onto
        /// it.
        /// </summary>
        void handleUiCursor () {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null) {
                return;
            }
            RectTransform selectedRect = eventSystem.currentSelectedGameObject.transform as RectTransform;
            if (selectedRect == null) {
                return;
            }
            snapTo (selectedRect);
            uiCursor.transform.position2d (selectedRect.position2d () + this.uiCorsorOffset);
            if (uiCursorImage) {
                var color = uiCursorImage.color;
                // Alpha eases toward 1 while menu input is enabled and toward 0 otherwise, on
                // unscaled time so it still moves while paused; setVisible resets it to 0, so the
                // cursor fades in after each show.
                color.a = (float)Math2d.interpolateTo (color.a, InControl.InputManager.inMenuInputEnabled ? 1 : 0, Time.unscaledDeltaTime, 3);
                uiCursorImage.color = color;
            }
        }

        /// <summary>
        /// Works in the scroll rect's local space, where currentPosition.y is the top of the
        /// visible area and currentPosition.y minus panelHeight its bottom.
        /// </summary>
        public void snapTo (RectTransform target) {
            // Forces layout first so rect positions and heights are current for this frame.
            Canvas.ForceUpdateCanvases ();
            RectTransform panel = scrollRect.transform as RectTransform;
            Vector2 currentPosition = (Vector2)scrollRect.transform.InverseTransformPoint (formContainer.position) - formContainer.anchoredPosition;
            float panelHeight = panel.rect.height;
            Vector2 targetPosition = scrollRect.transform.InverseTransformPoint (target.position);
            float targetHeight = target.rect.height;

            float push = 0;
            // A target whose top is above the view pushes by the overshoot; one whose bottom is
            // below pushes by a negative amount. With current 0, panel 400, target y -380 and
            // height 50, the bottom is -430, so push is -30.
            if (targetPosition.y >= currentPosition.y) {
                push = targetPosition.y - currentPosition.y;
            } else if (targetPosition.y - targetHeight <= currentPosition.y - panelHeight) {
                push = (targetPosition.y - targetHeight) - (currentPosition.y - panelHeight);
            }
            // Pushes of 0.1 or less are dropped so an element already in view sends no scroll
            // event.
            if (System.Math.Abs (push) <= 0.1f) {
                return;
            }
            // The push reaches the ScrollRect as a scroll event, so its own clamping and scroll
            // sensitivity apply.
            PointerEventData pointer = new PointerEventData (EventSystem.current);
            pointer.scrollDelta = new Vector2 (0, push);
            scrollRect.OnScroll (pointer);
        }
        /// <summary>
        /// Handle of the running blur fade, kept so a new setVisible can stop it before starting
        /// another.
        /// </summary>
        Coroutine blurAndAttenuateAudioCoroutine = null;

        public void setVisible (bool _visible, bool _showLoading = false) {
            visible = _visible;
            // A child holding a RenderSettingsZone is faded in or out instead of toggled; every
            // other child is activated or deactivated directly.
            foreach (Transform child in this.transform) {
                var renderSettings = child.GetComponent<RenderSettingsZone> ();
                if (renderSettings) {
                    if (blurAndAttenuateAudioCoroutine != null) {
                        StopCoroutine (blurAndAttenuateAudioCoroutine);
                        blurAndAttenuateAudioCoroutine = null;
                    }
                    blurAndAttenuateAudioCoroutine = StartCoroutine (blurAndAttenuateAudio (renderSettings, visible, 0.3f, true));
                } else {
                    child.gameObject.SetActive (_visible);
                }
            }
            // The loading indicator shows only when _showLoading is passed.
            loading.SetActive (_showLoading);
            if (_visible) {
                disableInput ();
            } else {
                enableInput ();
            }
            // The title menu swaps background music for its ambiance; the in-game menu pauses or
            // unpauses the game.
            if (isMainMenu) {
                if (_visible) {
                    Manager.audio.stopBackgroundMusicPlay ();
					feedbackPlayer.play (Feedback.bank.gui.ambiance);
                } else {
					feedbackPlayer.stop (Feedback.bank.gui.ambiance);
                }
            } else {
                if (_visible) {
                    Manager.main.pause ();
                } else {
                    Manager.main.unpause ();
                }
            }
            if (uiCursorImage) {
                uiCursorImage.color = uiCursorImage.color.a (0);
            }
        }

        /// <summary>
        /// Blends the zone's weight over _time seconds of unscaled time, so it still runs while the
        /// game is paused. With _time 0.3, after 0.1 s timeLeft is 0.2 and t is 0.667, or 0.333
        /// when blurring. The zone is activated before a blur and deactivated only after an unblur
        /// ends.
        /// </summary>
        IEnumerator blurAndAttenuateAudio (RenderSettingsZone _blurZone, bool _blur, float _time, bool _smooth = true) {
            float timeLeft = _time;
            bool done = false;
            Manager.audio.setMenuAttenuation (_blur, _time);
            if (_blur) {
                _blurZone.gameObject.SetActive (true);
            }
            while (!done) {
                timeLeft -= Time.unscaledDeltaTime;
                if (timeLeft < 0) {
                    timeLeft = 0;
                    done = true;
                }
                float t = timeLeft / _time;
                if (_blur) {
                    t = 1 - t;
                }
                if (_smooth) {
                    t = t.smooth ();
                }
                _blurZone.blendWeight = t;
                yield return null;
            }
            if (!_blur) {
                _blurZone.gameObject.SetActive (false);
            }
            // Clearing the handle lets setVisible skip stopping a fade that has already finished.
            blurAndAttenuateAudioCoroutine = null;
        }

        /// <summary>
        /// Keeps beginDisableInGameInput and endDisableInGameInput paired: repeated calls to either
        /// method do nothing until the other one runs.
        /// </summary>
        bool inputDisabled = false;

        void disableInput () {
            if (!inputDisabled) {
                inputDisabled = true;
                InControl.InputManager.beginDisableInGameInput ();
            }
        }
        void enableInput () {
            if (inputDisabled) {
                inputDisabled = false;
                InControl.InputManager.endDisableInGameInput ();
            }
        }

        private void init () {
            loadingText.text = MenuFormTitle.getEntry ("loading");
            // Keeps a form already assigned and creates an empty one only if there is none.
            formTitle.form = formTitle.form ?? new ZaltaTia.UI.Form ();
            formTitle.formContainer = formContainer;
            formTitle.pageTitle = pageTitle;
            formTitle.scrollViewMask = scrollViewMask;
            formTitle.scrollViewMaskImg = scrollViewMaskImg;
            formTitle.onElementMove = onElementMove;
            formTitle.onElementSubmit = onElementSubmit;
            formTitle.onElementBack = onElementBack;
            formTitle.owner = this;
            // The title menu shows itself at once; the in-game menu stays hidden with nothing
            // selected until pause is pressed.
            if (isMainMenu) {
                setVisible (true);
                formTitle.init (true);
            } else {
                formTitle.init (false);
                EventSystem.current.SetSelectedGameObject (null);
            }
        }

        /// <summary>
        /// While true, LateUpdate returns at once, so no menu input is handled during credits.
        /// </summary>
        bool creditsInProgress { get; set; }

        /// <summary>
        /// Hides the scroll view and logo and stops ambiance; creditsEnd restores all three.
        /// </summary>
        internal void creditsBegin () {
            creditsInProgress = true;
            if (scrollRect) {
                scrollRect.gameObject.SetActive (false);
            }
            if (logo) {
                logo.gameObject.SetActive (false);
            }
            feedbackPlayer.stop (Feedback.bank.gui.ambiance);
        }

        internal void creditsEnd () {
            creditsInProgress = false;
            if (scrollRect) {
                scrollRect.gameObject.SetActive (true);
            }
            if (logo) {
                logo.gameObject.SetActive (true);
            }
			feedbackPlayer.play (Feedback.bank.gui.ambiance);
        }

        /// <summary>
        /// AudioSource added to this object on first use and reused after that.
        /// </summary>
        private AudioSource menuLanguageChanged;
        private int menuLanguageChangedLastFrame = -1;
        internal void onLanguageChanged (int _languageId) {
            // Ignores a call in the same or the next frame as the last one handled; after frame
            // 200, calls at frames 200 and 201 return and one at 202 runs.
            if ((menuLanguageChangedLastFrame + 1) >= Time.frameCount) {
                return;
            }
            menuLanguageChangedLastFrame = Time.frameCount;
            var voiceDatabase = Manager.data.getVoiceDataBase (_languageId);
            if (!voiceDatabase) {
                return;
            }
            // Plays this fixed entry from the chosen language's voice database through the voice
            // mixer group, stopping any clip still playing; a missing database, entry or clip
            // plays nothing.
            var entry = voiceDatabase.getEntry ("seed/01_01_00");
            if (entry == null || entry.audioClip == null) {
                return;
            }
            if (!menuLanguageChanged) {
                menuLanguageChanged = this.gameObject.AddComponent<AudioSource> ();
            }
            menuLanguageChanged.Stop ();
            menuLanguageChanged.clip = entry.audioClip;
            menuLanguageChanged.outputAudioMixerGroup = Manager.audio.mixer.voice;
            menuLanguageChanged.Play ();
        }
    }
}
