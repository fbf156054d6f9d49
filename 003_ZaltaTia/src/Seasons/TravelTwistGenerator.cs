/*
 * Drives a twist ribbon's appear and disappear animation with a small state machine ticked every
 * Update. show acts only from Close and goes to WaitingToOpen, then after appearDelay to Opening,
 * which unrolls the ribbon over totalLength / unrollSpeed seconds and settles in Open; hide goes
 * to Closing from any state and rewinds over totalLength / reverseUnrollSpeed into Close. With
 * _instant, either call jumps straight to its end state. Each state change sets the particles, the
 * portal sensor and looping feedbacks, while setT moves the ribbon's visible length, alpha and
 * unroll particles together.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    using Ribbon = Swing.Geometry.Ribbon;

    public abstract class TravelTwistGenerator : BaseMonoBehaviour
    {
        public bool isTriggerringSoundscape;

        [DependsOn("isTriggerringSoundscape")]
        public SoundscapeFadeTrigger.TriggerSoundscapeId soundScapeTriggerId;

        public BaseSensor portalIn;
        public TwistRibbonGenerator ribbonGenerator;
        public ParticleSystem particlesDuringUnroll;
        public ParticleSystem particlesAlongTwist;
        public ParticleSystem[] particlesOnPortals;

        public float unrollSpeed = 10f;
        public float reverseUnrollSpeed = 10f;
        public float appearDelay;

        public FeedbackPlayer feedbackPlayer;

        enum State
        {
            Close,
            Closing,
            WaitingToOpen,
            Opening,
            Open,
        }

        /// <summary>
        /// Starts at the enum default, Close, so show works on a fresh instance.
        /// </summary>
        State state;

        Ribbon twist { get { return (Ribbon)ribbonGenerator.output; } }

        /// <summary>
        /// Seconds the current unroll or rewind takes; set on entering Opening or Closing.
        /// </summary>
        float unrollDuration;

        /// <summary>
        /// Counts down the appear delay in WaitingToOpen, and counts up elapsed time in Opening and
        /// Closing.
        /// </summary>
        float timer;

        public void generate()
        {
            ribbonGenerator.forceBuild();
        }

        public void hide(bool _instant = false)
        {
            changeState(_instant ? State.Close : State.Closing);
        }

        public void show(bool _instant = false)
        {
            // Calls made while not closed are ignored, so show cannot restart an opening or
            // interrupt a closing.
            if (state == State.Close)
                changeState(_instant ? State.Open : State.WaitingToOpen);
        }

        protected override void Update()
        {
            base.Update();

            updateState(Time.deltaTime);
        }

        public bool isClosed { get { return state == State.Close; } }

        void changeState(State _state)
        {
            state = _state;

            switch (state)
            {
                case State.Close:
                    setT(0);
                    enablePortals(false);
                    particlesDuringUnroll.enableEmission(false);
                    particlesAlongTwist.enableEmission(false);
                    particlesOnPortalEnableEmission(false);
                    feedbackPlayer.stop(Feedback.bank.travelRibbon.idle);
                    feedbackPlayer.stop(Feedback.bank.travelRibbon.inClose);
                    feedbackPlayer.stop(Feedback.bank.travelRibbon.inFar);
                    break;
                case State.Closing:
                    // Example: a ribbon 20 long with reverseUnrollSpeed 10 rewinds in 2 seconds.
                    unrollDuration = twist.totalLength / reverseUnrollSpeed;
                    timer = 0;
                    feedbackPlayer.play(Feedback.bank.travelRibbon.appear);
                    break;
                case State.WaitingToOpen:
                    // With no delay this recurses into Opening at once, so the state never stays
                    // WaitingToOpen.
                    if (appearDelay <= 0) changeState(State.Opening);
                    else timer = appearDelay;

                    break;
                case State.Opening:
                    unrollDuration = twist.totalLength / unrollSpeed;
                    timer = 0;
                    particlesDuringUnroll.enableEmission(true);
                    particlesAlongTwist.enableEmission(false);
                    particlesOnPortalEnableEmission(true);
                    feedbackPlayer.play(Feedback.bank.travelRibbon.appear);
                    feedbackPlayer.play(Feedback.bank.travelRibbon.inClose);
                    feedbackPlayer.play(Feedback.bank.travelRibbon.inFar);

                    // The soundscape trigger fires at the start of an animated opening, not on an
                    // instant show.
                    if (isTriggerringSoundscape)
                    {
                        SoundscapeFadeTrigger.onTriggerEvent(soundScapeTriggerId);
                    }

                    break;
                case State.Open:
                    setT(1);
                    // The portal sensor is enabled here and disabled on Close, so it is active
                    // while the ribbon is fully open.
                    enablePortals(true);
                    particlesDuringUnroll.enableEmission(false);
                    particlesAlongTwist.enableEmission(false);
                    particlesOnPortalEnableEmission(true);
                    feedbackPlayer.play(Feedback.bank.travelRibbon.idle);
                    feedbackPlayer.play(Feedback.bank.travelRibbon.inClose);
                    feedbackPlayer.play(Feedback.bank.travelRibbon.inFar);
                    break;
            }
        }

        void enablePortals(bool _enable)
        {
            if (!portalIn)
                return;

            portalIn.enabled = _enable;
        }

        void particlesOnPortalEnableEmission(bool _enable)
        {
            foreach (ParticleSystem system in particlesOnPortals)
            {
                if (_enable)
                {
                    // Play then Clear restarts emission without leftover particles; entering Open
                    // after Opening clears them again.
                    system.Play();
                    system.Clear();
                }
                else
                {
                    system.Stop();
                }
            }
        }

        void updateState(float _dt)
        {
            switch (state)
            {
                case State.WaitingToOpen:
                    timer -= _dt;

                    if (timer <= 0) changeState(State.Opening);

                    break;
                case State.Opening:
                    timer += _dt;

                    // Past the duration the end state takes over and this frame's setT is skipped,
                    // since Open sets 1 and Close sets 0; a zero-length ribbon finishes on the
                    // first frame with positive delta.
                    if (timer > unrollDuration)
                    {
                        changeState(State.Open);
                        return;
                    }

                    // Example: unrollDuration 2 and timer 0.5 give t 0.25 here; the same timer
                    // while closing gives 1 - 0.25 = 0.75.
                    float open_t = timer / unrollDuration;
                    setT(open_t);
                    break;
                case State.Closing:
                    timer += _dt;

                    if (timer > unrollDuration)
                    {
                        changeState(State.Close);
                        return;
                    }

                    float close_t = timer / unrollDuration;
                    setT(1 - close_t);
                    break;
            }
        }

        /// <summary>
        /// t runs from 0, hidden, to 1, fully unrolled; it sets the length cursor and the renderer
        /// alpha, and places the unroll particles at distance t * totalLength along the ribbon,
        /// moved to world space by the ribbon's transform.
        /// </summary>
        void setT(float _t)
        {
            twist.lengthCursor = _t;
            setAlpha(_t);

            particlesDuringUnroll.transform.position = twist.transform.TransformPoint(twist.getPosAtDistance(_t * twist.totalLength));
        }

        void setAlpha(float _alpha)
        {
            var renderer = ribbonGenerator.GetComponent<TwistRibbonRenderer>();
            renderer.color.a = _alpha;
        }
    }
}
