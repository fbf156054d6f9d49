/*
 * Drives a player character by writing synthetic input into a ScriptableDevice instead of the real
 * controller. A stack of modes records each request for control, and each mode maps to one nested
 * state object. Switching states runs the old state's exit hook before the new one's enter hook.
 * While the component is enabled, Update ticks the current state and then the device.
 * MoveToTargetEvent starts a scripted walk, GiveControlBackEvent ends control, and stims go to the
 * current state when it listens for them. Control starts with beginControl and ends through
 * endControl or giveControlBack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl.Engine.Swing;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class PlayerAI : BaseMonoBehaviour, 
        IEventListener<FullscreenYapStim>,
        IEventListener<BushMoveStim>,
        IEventListener<MoveToTargetEvent>,
        IEventListener<GiveControlBackEvent>
    {
        public enum Mode
        {
            None,
            Domesticate,
            ExpulseSpirit,
            ControlOnTrigger,
            MoveToTarget,
            Wait,
            WaitWithLimitedControls,
            RegionTransitionEnter,
            RegionTransitionExit,
        }

        /// <summary>
        /// Base for the AI states; init must run before any hook, because owner and device are both
        /// read through the owning player.
        /// </summary>
        [System.Serializable]
        protected abstract class State
        {
            public void init(PlayerController _owner)
            {
                owner = _owner;
            }

            protected PlayerController owner { get; private set; }

            public virtual void onStateEnter() { }
            public virtual void onStateExit() { }
            public virtual void onStateUpdate(float _dt) { }

            /// <summary>
            /// Reached through owner.ai, so every state writes to the same device that the player's
            /// PlayerAI updates.
            /// </summary>
            protected ScriptableDevice device { get { return owner.ai.device; } }
        }

        [System.Serializable]
        protected class StateList
        {
            public StateOff off;

            public StateWait wait;

            public StateLimitedControls limitedControls;

            public StateDomesticate domesticate;

            public StateMoveToTarget moveToTarget;

            [NotNull]
            private State m_current;

            [NotNull]
            public State current
            {
                get { return m_current; }
                // Assigning the state that is already current does nothing, so its enter hook is
                // not re-run; otherwise the old state exits, the timer restarts at zero and the
                // new state enters, in that order.
                set
                {
                    DebugExt.AssertException(value != null, "don't set currentState to null!");
                    if (m_current == value) {
                        return;
                    }
                    m_current.onStateExit();
                    currentStateTimer = 0f;
                    m_current = value;
                    m_current.onStateEnter();
                }
            }

            /// <summary>
            /// Seconds spent in the current state; only update adds to it, and each real state
            /// change resets it to zero.
            /// </summary>
            public float currentStateTimer { get; private set; }

            internal void update(float _dt)
            {
                current.onStateUpdate(_dt);
                currentStateTimer += _dt;
            }

            /*Set first state without calling onStateExit of previous state.*/
            public void setFirstState([NotNull]State _state)
            {
                // Needed once at start-up, because m_current is still null and the current setter
                // would call onStateExit on it.
                m_current = _state;
                m_current.onStateEnter();
            }
        }

        public PlayerController owner;
        public Action<PlayerController> onStimCallback;
        [SerializeField]
        private StateList states;
        [System.NonSerialized]
        private State[] stateArray;
        /// <summary>
        /// Mirrors the mode whose state is current; Mode.None means the off state.
        /// </summary>
        private Mode mode;

        private readonly ScriptableDevice device = new ScriptableDevice();
        /// <summary>
        /// Modes pushed by beginControl; endControl pops from it to go back to an earlier mode.
        /// </summary>
        private readonly Stack<Mode> modeContext = new Stack<Mode>();

        private void initStates()
        {
            // Gathers the states so a single loop can hand each one its owner.
            stateArray = new State[]
            {
                states.off,
                states.wait,
                states.limitedControls,
                states.domesticate,
                states.moveToTarget,
            };

            foreach (State state in stateArray)
            {
                state.init(owner);
            }
        }

        #region API

        /*Events will be sent to the raw input device.(not the real input device before parsing and mapping)
          So all the buttons you will see in game by default are those exposed in the raw device. */
        public InControl.Engine.Swing.ScriptableDevice raw { get { return device; } }
        public Mode currentMode { get { return mode; } }

        public Transform maxTargetPoint { get; set; }

        protected override void Awake()
        {
            base.Awake();
            initStates();
            // Starts in off and disabled, so Update does nothing until beginControl is called.
            states.setFirstState(states.off);
            enabled = false;
        }

        /// <summary>
        /// Each call pushes its mode, even a repeated one, while the state switch is skipped if the
        /// state is unchanged. Example: Wait then MoveToTarget leaves the stack [Wait,
        /// MoveToTarget] with MoveToTarget current.
        /// </summary>
        public void beginControl(PlayerAI.Mode _mode)
        {
            modeContext.Push(_mode);
            states.current = getStateDependingMode(_mode);
            mode = _mode;
            enabled = true;
        }

        public void endControl()
        {
            /*Pop current mode.*/
            if (modeContext.Count == 0) {
                giveControlBack();
                return;
            }

            // The device is cleared before the state switch, so the next state's enter hook starts
            // from a cleared device.
            device.clear();
            // Removes the current mode, then also pops the one beneath, which becomes current.
            // Example: [Wait, MoveToTarget] ends with mode Wait and an empty stack; a single entry
            // ends in None, the off state and a disabled component.
            modeContext.Pop();
            mode = modeContext.Count > 0 ? modeContext.Pop() : Mode.None;
            states.current = getStateDependingMode(mode);
            enabled = states.current != states.off;
        }

        /*Give control back to the user.(internal mode is set to off)*/
        public void giveControlBack()
        {
            modeContext.Clear();
            mode = Mode.None;
            // Clearing maxTargetPoint means the domesticate clamp must be set again for the next
            // controlled sequence.
            maxTargetPoint = null;
            states.current = getStateDependingMode(mode);
            enabled = false;
        }

        /// <summary>
        /// ControlOnTrigger, ExpulseSpirit and both region-transition modes have no state of their
        /// own and fall through to wait, which resets the inputs on entry.
        /// </summary>
        private State getStateDependingMode(Mode _mode)
        {
            switch (_mode) {
                case Mode.Domesticate:
                    return states.domesticate;
                case Mode.None:
                    return states.off;
                case Mode.MoveToTarget:
                    return states.moveToTarget;
                case Mode.Wait:
                    return states.wait;
                case Mode.WaitWithLimitedControls:
                    return states.limitedControls;
                default:
                    return states.wait;
            }
        }

        /// <summary>
        /// True exactly while the component is enabled, which beginControl, endControl and
        /// giveControlBack keep in step with the current state.
        /// </summary>
        public bool isInControl { get { return enabled; } }

        #endregion


        protected override void Update()
        {
            base.Update();
            float dt = Time.deltaTime;
            // The state writes its inputs before device.Update is called with the current input
            // tick, so they are part of the same frame's device update.
            states.current.onStateUpdate(dt);
            device.Update(InControl.InputManager.CurrentTick, dt);
        }


        void IEventListener<FullscreenYapStim>.onEvent(FullscreenYapStim _stim)
        {
            onStim(_stim);
        }

        void IEventListener<BushMoveStim>.onEvent(BushMoveStim _stim)
        {
            onStim(_stim);
        }

        /// <summary>
        /// Stims are ignored while the user has control. Among the shown states only
        /// StateDomesticate listens for these stims. The callback runs only on Enter stims, after
        /// the state has reacted, and receives owner.
        /// </summary>
        private void onStim<TStim>(TStim _stim) where TStim : StimEvent
        {
            if (!enabled) {
                return;
            }

            var fullScreenListener = states.current as IEventListener<TStim>;
            if (fullScreenListener != null) {
                fullScreenListener.onEvent(_stim);
            }
            if (_stim.state == StimEventState.Enter && onStimCallback != null) {
                onStimCallback.Invoke(owner);
            }
        }

        void IEventListener<MoveToTargetEvent>.onEvent(MoveToTargetEvent _event)
        {
            // Must be set before beginControl because StateMoveToTarget.onStateEnter reads the
            // target from it. If MoveToTarget is already current, the setter skips onStateEnter
            // and only the stored parameter changes.
            states.moveToTarget.eventParam = _event;
            beginControl(Mode.MoveToTarget);
        }

        void IEventListener<GiveControlBackEvent>.onEvent(GiveControlBackEvent _event)
        {
            // Ignored when the AI is not in control, so the stack and maxTargetPoint are left
            // untouched.
            if( ! isInControl) {
                return;
            }
            giveControlBack();
        }

        /// <summary>
        /// Has effect only while domesticate is current; leaving that state resets the flag to
        /// false.
        /// </summary>
        public void domesticateIgnoreMoveEvent(bool _ignore)
        {
            if (states.current == states.domesticate) {
                states.domesticate.ignoreMoveEvent = _ignore;
            }
        }
        #region states


        [System.Serializable]
        protected class StateOff : State
        {
        }


        [System.Serializable]
        protected class StateWait : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                // Resets the inputs on entry so stick and button values from the previous state
                // are not kept.
                device.inputs.reset();
            }
        }


        [System.Serializable]
        protected class StateLimitedControls : State
        {
            /// <summary>
            /// Largest stick magnitude allowed while in this state.
            /// </summary>
            public float maxRawInput = 0.4f;
            /// <summary>
            /// How far ahead along x, in world units, the next position is tested against the
            /// camera rect.
            /// </summary>
            public float screenBorderMargin = 1.5f;
            /// <summary>
            /// Beyond this x distance from the nearer camera edge the player is not steered back
            /// into view.
            /// </summary>
            public float maxDistanceReturnIntoScreen = 10f;

            public override void onStateEnter()
            {
                base.onStateEnter();
                device.inputs.reset();
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // Horizontal intent read from the real input rather than the AI device: right
                // minus left, clamped to [-1, 1].
                float rawLeft = Mathf.Clamp(InControl.InputManager.inGameActionsAlwaysRealInput.moveRight.Value -
                                            InControl.InputManager.inGameActionsAlwaysRealInput.moveLeft.Value, -1f, 1f);

                Vector2 pos = owner.transform.position2d();
                // Look-ahead point in the walking direction; Mathf.Sign returns 1 for zero, so
                // with no input the probe goes to the right.
                Vector2 futurePos = pos + Mathf.Sign(rawLeft)*Vector2.right*screenBorderMargin;
                Rect rect = Manager.camera.currentRect;

                // Outside the view the user's input is replaced: steer toward the nearer edge if
                // it is within maxDistanceReturnIntoScreen, else stop. Example: rect x from 0 to
                // 20 and pos.x 23 give maxDist 3 and minDist 23, so rawLeft is -1 and the player
                // walks left.
                if( ! rect.Contains(pos)) {
                    float maxDist = Mathf.Abs(pos.x - rect.max.x);
                    float minDist = Mathf.Abs(pos.x - rect.min.x);
                    if (maxDist < minDist && maxDist < maxDistanceReturnIntoScreen) {
                        rawLeft = -1;
                    } else if (minDist < maxDist && minDist < maxDistanceReturnIntoScreen) {
                        rawLeft = 1;
                    } else {
                        rawLeft = 0;
                    }
                } else if ( ! rect.Contains(futurePos)) {
                    rawLeft = 0;
                }

                // Keeps the sign and caps the magnitude: with maxRawInput 0.4, 0.7 becomes 0.4 and
                // -0.2 stays -0.2.
                device.inputs.leftX = Mathf.Sign(rawLeft)*Mathf.Clamp(Mathf.Abs(rawLeft), 0f, maxRawInput);
            }

            public override void onStateExit()
            {
                base.onStateExit();
                // Zeroes the stick so the next state does not inherit the capped walk.
                device.inputs.leftX = 0f;
            }
        }


        [System.Serializable]
        protected class StateDomesticate : State,
            IEventListener<FullscreenYapStim>,
            IEventListener<BushMoveStim>
        {
            /// <summary>
            /// Stick magnitudes at the ends of a walk and at full speed; goNearPointLoop blends
            /// between them.
            /// </summary>
            [Range(0f, 1f)]
            public float minLeftStick = 0.2f;
            [Range(0f, 1f)]
            public float maxLeftStick = 0.8f;
            /// <summary>
            /// Distance from the start and from the target over which speed ramps between
            /// minLeftStick and maxLeftStick.
            /// </summary>
            public float accelDecelDist = 1f;

            /// <summary>
            /// Non-null while a walk coroutine runs on owner; the coroutine clears it when it
            /// finishes.
            /// </summary>
            private Coroutine goNearPointCoroutine;
            private Vector2 startPos;
            private Vector2 targetPos;
            /// <summary>
            /// When set, the walk target follows this transform on each frame.
            /// </summary>
            private Transform movingTargePos;

            public bool ignoreMoveEvent { get; set; }

            public override void onStateEnter()
            {
                base.onStateEnter();
                // Paired with muteMicrophoneEnd in onStateExit, so the microphone stays muted
                // exactly while this state is current.
                owner.muteMicrophoneBegin();
            }

            public override void onStateExit()
            {
                base.onStateExit();
                owner.muteMicrophoneEnd();
                // A walk still running when the state ends is stopped so it cannot keep writing to
                // the device.
                if (goNearPointCoroutine != null) {
                    owner.StopCoroutine(goNearPointCoroutine);
                    goNearPointCoroutine = null;
                }
                ignoreMoveEvent = false;
            }

            private void goNearPoint(Vector2 _point)
            {
                targetPos = _point;

                // Clamps a target that lies past maxTargetPoint in the same direction. Example:
                // pos.x 0, target 8 and limit 5 give a positive product with 8 > 5, so the target
                // becomes 5; a target of -3 is kept because it lies on the other side.
                if (owner.ai.maxTargetPoint) {
                    Vector2 maxTargetPoint = owner.ai.maxTargetPoint.position;
                    Vector2 pos = owner.transform2D.position;
                    float distTargetPos = targetPos.x - pos.x;
                    float distMaxPos = maxTargetPoint.x - pos.x;

                    if (distTargetPos * distMaxPos > 0 &&
                        Mathf.Abs(distTargetPos) > Mathf.Abs(distMaxPos)) {
                        targetPos.x = maxTargetPoint.x;
                    }
                }


                // A walk already running picks up the new targetPos on its next frame; startPos is
                // kept so the ramp continues.
                if (goNearPointCoroutine != null) {
                    return;
                }
                startPos = owner.transform2D.position;

                goNearPointCoroutine = owner.StartCoroutine(goNearPointLoop());
            }

            private IEnumerator goNearPointLoop()
            {
                // Waits one frame before moving.
                yield return null;
                bool moveDone = false;

                do {
                    Vector2 pos = owner.transform2D.position;

                    if (movingTargePos) {
                        targetPos = movingTargePos.position;
                    }

                    // Direction is judged from startPos, not the current position, so the loop
                    // does not reverse after passing the target.
                    bool right = targetPos.x > startPos.x;
                    float walkFactor = right ? 1f : -1f;
                    float distStart = Mathf.Abs(startPos.x - pos.x);
                    float distTarget = Mathf.Abs(targetPos.x - pos.x);
                    // With accelDecelDist 1, min 0.2 and max 0.8, a player 1.5 from the start and
                    // 5 from the target gets startLerp 0.5, targetLerp 1, lerp 0.5 and stick 0.5;
                    // within 1 unit of either end the stick is 0.2.
                    float startLerp = Mathf.Clamp01((distStart - accelDecelDist) / accelDecelDist);
                    float targetLerp = Mathf.Clamp01((distTarget - accelDecelDist) / accelDecelDist);
                    float lerp = Mathf.Min(startLerp, targetLerp);
                    float leftX = Mathf.Lerp(minLeftStick, maxLeftStick, lerp);

                    device.inputs.leftX = walkFactor*leftX;

                    /*if player has stuck or target the target position is detected.*/
                    if (right && pos.x > targetPos.x) {
                        moveDone = true;
                    } else if ( ! right && pos.x < targetPos.x) {
                        moveDone = true;
                    }
                    // Also ends when the stick component reports stuck and edge transitions are
                    // not being kept.
                    if (owner.stick.isSticked && ! owner.stick.keepAllowEdgeTransitionning) {
                        moveDone = true;
                    }

                    yield return null;
                } while (!moveDone);

                // Releases the stick and marks the walk as finished so goNearPoint can start a new
                // one.
                device.inputs.leftX = 0f;
                goNearPointCoroutine = null;
            }

            void IEventListener<FullscreenYapStim>.onEvent(FullscreenYapStim _stim)
            {
                // Ignores stims from the owner's own feedback player, non-Enter stims, and every
                // stim while move events are ignored.
                if (_stim.feedbackPlayer == owner.feedbackPlayer) {
                    return;
                }
                if (_stim.state != StimEventState.Enter) {
                    return;
                }
                if (ignoreMoveEvent) {
                    return;
                }
                Transform target = _stim.sender.transform;
                goNearPoint(target.position);
            }

            void IEventListener<BushMoveStim>.onEvent(BushMoveStim _stim)
            {
                if (_stim.feedbackPlayer == owner.feedbackPlayer) {
                    return;
                }
                // Only fullscreen bush moves count. Enter starts a walk that follows the bush;
                // Exit stops following, and the walk still heads for the last position read.
                if ( ! _stim.fullscreen) {
                    return;
                }
                if (ignoreMoveEvent) {
                    return;
                }
                switch (_stim.state) {
                    case StimEventState.Enter:
                        Transform target = _stim.sender.transform;
                        movingTargePos = target;
                        goNearPoint(target.position);
                        break;
                    case StimEventState.Exit:
                        movingTargePos = null;
                        break;
                    default:
                        break;
                }
            }
        }


        [System.Serializable]
        protected class StateMoveToTarget : State
        {
            /// <summary>
            /// Stick magnitude used far from the target and the upper end of the adaptive ramp.
            /// </summary>
            public float maxRawInput = 0.4f;

            /// <summary>
            /// Set by the MoveToTargetEvent listener before the state is entered, and cleared on
            /// exit.
            /// </summary>
            public MoveToTargetEvent eventParam { get; set; }
            private bool targetReached;
            private bool walkRight;
            private float walkSign;
            
            /// <summary>
            /// Slows the walk near the target. Example: maxRawInput 0.4, minRawInputDistance 2,
            /// minRawInput 0.1 and minGamepadInput 0.05 give minInput 0.1, so at distance 1 the
            /// input is lerp(0.1, 0.4, 0.5) = 0.25. The added 0.005 keeps the value above the
            /// player's minimum gamepad input.
            /// </summary>
            private void updateAdaptativeRawInput()
            {
                float rawInput = maxRawInput;
                float distToTarget = Mathf.Abs(owner.transform2D.position.x - eventParam.target.position.x);

                if (distToTarget <= eventParam.minRawInputDistance) {
                    float minInput = Mathf.Max(owner.minGamepadInput + 0.005f, eventParam.minRawInput);
                    rawInput = Mathf.Lerp(minInput, maxRawInput, distToTarget / eventParam.minRawInputDistance);
                }

                owner.ai.raw.inputs.leftX = walkSign * rawInput;
            }

            public override void onStateEnter()
            {
                base.onStateEnter();
                // Direction is fixed on entry; the target counts as reached once the player
                // reaches or crosses it on that side.
                walkRight = eventParam.target.position.x > owner.transform2D.position.x;
                walkSign = walkRight ? 1 : -1;
                owner.ai.raw.inputs.leftX = walkSign * maxRawInput;

                if (eventParam.useAdaptativeRawInput) {
                    updateAdaptativeRawInput();
                }
            }

            public override void onStateExit()
            {
                base.onStateExit();

                // Exit runs the completion effects in order: a TriggerData Enter sent to the
                // linked component with the player as activator, then the callback, then the
                // requested facing.
                if (eventParam.linkComponentOnMoveDone) {
                    var data = new TriggerData { sender = owner , state = TriggerData.State.Enter, activator = owner.gameObject };
                    eventParam.linkComponentOnMoveDone.sendEvent(data);
                }
                if (eventParam.moveDoneCallback != null) {
                    eventParam.moveDoneCallback();
                }
                switch (eventParam.moveToTargetFacing) {
                    case MoveToTargetFacing.FaceLeft:
                        if (owner.isFacingRight) {
                            owner.turnLeftCommand();
                        }
                        break;
                    case MoveToTargetFacing.FaceRight:
                        if ( ! owner.isFacingRight) {
                            owner.turnRightCommand();
                        }
                        break;
                    case MoveToTargetFacing.KeepLast:
                    default:
                        break;
                }

                // Cleared so no later state reads the finished event.
                eventParam = null;
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                targetReached = walkRight
                                    ? owner.transform2D.position.x >= eventParam.target.position.x
                                    : owner.transform2D.position.x <= eventParam.target.position.x;

                if (eventParam.useAdaptativeRawInput) {
                    updateAdaptativeRawInput();
                }

                // On arrival either control goes back to the user, or this mode ends and Wait is
                // pushed so the AI keeps holding the player still. endControl runs onStateExit,
                // which clears eventParam, so nothing after it reads eventParam.
                if (targetReached) {
                    owner.ai.raw.inputs.leftX = 0;

                    if (eventParam.giveControlBackOnMoveDone) {
                        owner.ai.giveControlBack();
                    } else {
                        owner.ai.endControl();
                        owner.ai.beginControl(Mode.Wait);
                    }
                }
            }
        }
        #endregion
    }


}
