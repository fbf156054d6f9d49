/*
 * A crystal that reacts to seasons, light and yap stims. Season callbacks either snap its tint
 * colour or fade it. Light enter and exit events move it between an idle state and an in-light
 * state. Yap stims switch its optional light shaft on or play sounds. Update runs both state
 * machines every frame: first the light state, which eases and pulses the shader power, then the
 * activation timer; every colour or power change goes through applyColor, and season callbacks are
 * registered on enable and removed on disable.
 */
using UnityEngine;
using Swing;
using ZaltaTia;
using System;

namespace ZaltaTia.Seasons
{
    public abstract class Crystal : BaseMonoBehaviour, IEventListener<YapStim>, IEventListener<LightStim>, ISeasonInstantChangeListener, IEditorSeasonInstantChangeListener, ISeasonTransitionEndListener
    {
        /// <summary>
        /// Duration in seconds of the colour fade that runs at the end of a season transition.
        /// </summary>
        public float timeChange = 0.5f;
        /// <summary>
        /// When false, light stims are ignored entirely, so the crystal never counts light, never
        /// forwards triggers and stays Idle.
        /// </summary>
        public bool needLightToPulse = true;
        [TooltipAttribute("the crystal lightshaft to manipulates when activating")]
        public CrystalLightShaft crystalLightShaft;
        public Transform attractPoint;
        public ParticleSystem changeColorParticleBurst;
        public FeedbackPlayer feedbackPlayer;
        public Tint tint;
        /// <summary>
        /// The running colour fade, kept so a new transition can stop it before starting another.
        /// </summary>
        Coroutine coroutine;
        Color currentColor;
        float currentPower;
        /// <summary>
        /// Extra power added on top of the base or pulsing power. It eases toward zero when Idle
        /// and toward powerLight.x minus power when in light.
        /// </summary>
        float currentPowerOffset;
        /// <summary>
        /// Seconds since the last light-state change; it sets the pulse phase and is reset by
        /// enterState.
        /// </summary>
        float timeInState = 0;
        float timeInActivationState = 0;
        public bool useLimitedActivationTime = false;
        [DependsOn("useLimitedActivationTime")]
        public float limitedActivationTime = 3;
        ActivationState activationState;
        State state;
        /// <summary>
        /// Number of light sources currently overlapping, raised on Enter and lowered on Exit; the
        /// crystal is InLight while this is above zero.
        /// </summary>
        int lightCount = 0;
        /// <summary>
        /// Created on the first applyColor call and reused afterwards.
        /// </summary>
        SwingMaterialPropertyBlock materialPropertyBlock;

        void registerCallback()
        {
            Manager.seasons.register((ISeasonInstantChangeListener)this);
            Manager.seasons.register((IEditorSeasonInstantChangeListener)this);
            Manager.seasons.register((ISeasonTransitionEndListener)this);
        }

        void unregisterCallback()
        {
            Manager.seasons.unregister((ISeasonInstantChangeListener)this);
            Manager.seasons.unregister((IEditorSeasonInstantChangeListener)this);
            Manager.seasons.unregister((ISeasonTransitionEndListener)this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            registerCallback();
            // Outside play mode the activation state is left alone. Because the field starts at
            // Invalid, this first call always passes the equality check and turns any light shaft
            // off.
            if (Application.isPlaying)
                goToActivationState(ActivationState.Unactive);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            unregisterCallback();
        }
        protected override void Start()
        {
            base.Start();
            initColor();
        }

        protected override void Update()
        {
            base.Update();
            updateState();
            updateActivationState();
        }

        void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season)
        {
            onSeasonInstantChange(_season);
        }

        void ISeasonInstantChangeListener.onSeasonInstantChange(Season _season)
        {
            onSeasonInstantChange(_season);
        }

        void onSeasonInstantChange(Season _season)
        {
            // During a transition the colour is left to onSeasonTransitionEnd, so an instant
            // change does not snap it mid-fade.
            if (Manager.seasons.isTransitioning)
                return;
            initColor();
        }

        void ISeasonTransitionEndListener.onSeasonTransitionEnd(Season _from, Season _to)
        {
            // Stopping the previous fade keeps two coroutines from writing currentColor at once.
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            coroutine = StartCoroutine(changeColor(_to, timeChange));
        }

        System.Collections.IEnumerator changeColor(Season _to, float _time)
        {
            float timeLeft = _time;
            // The burst uses the target colour at half alpha, read once when the fade starts.
            changeColorParticleBurst.startColor = tint.colors.target.a(0.5f);
            changeColorParticleBurst.Play(true);

            Color from = currentColor;
            Color to = tint.colors[_to];
            while (timeLeft > 0)
            {
                timeLeft -= Time.deltaTime;
                // t grows from 0 to 1 as time runs out: with _time 0.5 and 0.2 seconds elapsed,
                // timeLeft is 0.3 and t is 1 - 0.6 = 0.4. The clamp makes the last frame land
                // exactly on the target colour.
                float t = 1.0f - Mathf.Clamp01(timeLeft / _time);
                currentColor = Color.Lerp(from, to, t);
                applyColor();
                yield return null;
            }
            coroutine = null;
        }

        void initColor()
        {
            // Snaps straight to the target colour and base power with no fade.
            currentColor = tint.colors.target;
            currentPower = tint.power;
            applyColor();
        }
        void applyColor()
        {
            if (materialPropertyBlock == null)
                materialPropertyBlock = new SwingMaterialPropertyBlock(tint.tintSprite);
            materialPropertyBlock.SetTexture("_MainTex", tint.tintSprite.sprite.texture);
            materialPropertyBlock.SetColor("_Color", currentColor);
            materialPropertyBlock.SetFloat("_Pow", currentPower);
            tint.tintSprite.SetPropertyBlock(materialPropertyBlock.block);
        }

        void IEventListener<YapStim>.onEvent(YapStim _stim)
        {
            // Only the frame a yap stim starts is handled, and stims carrying this crystal's own
            // feedback player are ignored.
            if (_stim.state != StimEventState.Enter)
                return;
            if (_stim.feedbackPlayer == feedbackPlayer)
                return;
            switch (state)
            {
                case State.Idle:
                    // With a light shaft, a yap acts only while Unactive, activating the shaft and
                    // playing the yap sound; while already Active it is ignored. Without a shaft
                    // the sound plays every time.
                    if (crystalLightShaft)
                    {
                        if (activationState == ActivationState.Unactive)
                        {
                            goToActivationState(ActivationState.Active);
                            feedbackPlayer.play(Feedback.bank.crystal.yap);
                        }
                    }
                    else
                        feedbackPlayer.play(Feedback.bank.crystal.yap);
                    break;
                // In light, a yap plays the paint sound instead, whatever the activation state.
                case State.InLight:
                    feedbackPlayer.play(Feedback.bank.crystal.paint);
                    break;
            }
        }

        void IEventListener<LightStim>.onEvent(LightStim _data)
        {
            if (!needLightToPulse)
                return;

            // trigger
            var data = new TriggerData();
            data.sender = this;
            // States other than Enter and Exit leave the count unchanged and send the TriggerData
            // with its default state.
            switch (_data.state)
            {
                case StimEventState.Enter:
                    ++lightCount;
                    data.state = TriggerData.State.Enter;
                    break;
                case StimEventState.Exit:
                    --lightCount;
                    data.state = TriggerData.State.Exit;
                    break;
            }
            // The trigger goes to the object that sent the light, not to this crystal.
            _data.sender.gameObject.sendEvent(data);
            goToState(lightCount > 0 ? State.InLight : State.Idle);
        }

        void goToActivationState(ActivationState _activationState)
        {
            if (activationState == _activationState)
                return;
            // The activation timer restarts on every real change, so limited activation counts
            // from the moment of activating.
            timeInActivationState = 0;
            activationState = _activationState;
            switch (activationState)
            {
                case ActivationState.Active:
                    if (crystalLightShaft)
                        crystalLightShaft.turnOn();
                    break;
                case ActivationState.Unactive:
                    if (crystalLightShaft)
                        crystalLightShaft.turnOff();
                    break;
            }
        }
        void updateActivationState()
        {
            timeInActivationState += Time.deltaTime;
            switch (activationState)
            {
                case ActivationState.Active:
                    // With limited time on, an activation ends after limitedActivationTime seconds
                    // (3 by default), after which a new yap can activate it again.
                    if (useLimitedActivationTime && timeInActivationState > limitedActivationTime)
                        goToActivationState(ActivationState.Unactive);
                    break;
            }
        }

        void goToState(State _state)
        {
            // Requests for the current state are ignored, so timeInState, and with it the pulse
            // phase, is not restarted.
            if (state == _state)
                return;
            leaveState(_state);
            enterState(_state);
            state = _state;
        }
        void enterState(State _state)
        {
            timeInState = 0;
        }
        void leaveState(State _state)
        {

        }
        void updateState()
        {
            switch (state)
            {
                case State.Idle:
                    // Idle: the offset decays exponentially toward zero at powerSpeed per second;
                    // with offset 1, powerSpeed 2 and a 0.1 s frame it becomes 0.8. Once it is
                    // roughly zero the colour is no longer reapplied.
                    if (!currentPowerOffset.approx(0))
                    {
                        float dpowerOffset = (0 - currentPowerOffset);
                        currentPowerOffset += dpowerOffset * Time.deltaTime * tint.powerSpeed;
                        currentPower = tint.power + currentPowerOffset;
                        applyColor();
                    }
                    break;
                case State.InLight:
                    {
                        // In light, the offset eases toward the gap between powerLight.x and the
                        // base power.
                        float dpowerOffset = tint.powerLight.x - tint.power;
                        if (!currentPowerOffset.approx(dpowerOffset))
                        {
                            float remainingOffset = dpowerOffset - currentPowerOffset;
                            currentPowerOffset += remainingOffset * Time.deltaTime * tint.powerSpeed;
                        }

                        // The power pulses between powerLight.y and powerLight.x. The cosine term
                        // is 1 at timeInState 0, giving powerLight.x, and gives powerLight.y after
                        // pi / powerSpeed seconds.
                        currentPower = Mathf.Lerp(tint.powerLight.y, tint.powerLight.x, Mathf.Cos(timeInState * tint.powerSpeed) * 0.5f + 0.5f);
                        currentPower += currentPowerOffset;
                        applyColor();
                    }
                    break;
            }
            timeInState += Time.deltaTime;
        }

        enum ActivationState
        {
            /// <summary>
            /// Invalid is the default value, so the first transition into Unactive is never
            /// skipped.
            /// </summary>
            Invalid,
            Unactive,
            Active
        }

        enum State
        {
            Idle,
            InLight
        }

        [Serializable]
        public struct Tint
        {
            public SpriteRenderer tintSprite;
            public float power;
            /// <summary>
            /// x and y are the two ends of the in-light power pulse.
            /// </summary>
            public Vector2 powerLight;
            public float powerSpeed;
            public SeasonColors colors;
        }
    }
}
