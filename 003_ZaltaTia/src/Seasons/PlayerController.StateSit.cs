/*
 * Runs sitting as three sub-states. In plays the sit-in animation; Loop waits for input and fires
 * random idle events at random intervals; Out plays the sit-out animation and then returns to
 * idle. With the Spirit power, In jumps straight to Loop and Out goes straight to idle, skipping
 * both animations. Each update first checks the player is still on a floor and falls otherwise; an
 * optional instant jump goes to idle with a jump anticipated. Entry asserts the player is stuck to
 * an edge.
 */
using System;
using FarseerPhysics.Common;
using Swing;
using ZaltaTia;
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected class StateSit : State
        {
            // In s
            [Tooltip("Will play a random event at repeated intervals, between min and max seconds")]
            public float randomEventIntervalMin = 5f;
            [Tooltip("Will play a random event at repeated intervals, between min and max seconds")]
            public float randomEventIntervalMax = 10f;

            public bool allowInstantJump;
            public float timeBeforeSitting = 1f;

            
            private enum SubState
            {
                In = 0
                , Loop
                , Out
            }

            private SubState subState;
            private float nextEventTime;

            /// <summary>
            /// subState is set before the entry actions run. Because In can recurse into Loop,
            /// subState then ends as Loop.
            /// </summary>
            private void goToSubstate(SubState _subState)
            {
                subState = _subState;
                switch (_subState)
                {
                    case SubState.In:
                        if (owner.hasPower(Power.Spirit)) goToSubstate(SubState.Loop);
                        break;
                    case SubState.Loop:
                        planNextRandomEvent();
                        break;
                    case SubState.Out:
                        // With Spirit, Out switches to idle at once instead of waiting for the
                        // sit-out animation.
                        if (owner.hasPower(Power.Spirit)) states.current = states.idle;
                        break;
                }
            }
            
            public override void onStateEnter()
            {
                base.onStateEnter();
                DebugExt.Assert(stick.isSticked, "Player is not sticked, should not be in Sit state!");
                parameters.sitting = true;
                goToSubstate(SubState.In);
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                parameters.sitting = false;
                
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                // This floor check also updates the transform along the edge. Losing the floor
                // ends sitting by falling, before any input is read.
                if (!stick.checkStickAndUpdateTransform(Stick.EdgeType.Floor)) 
                {
                    states.current = states.fall;
                    return;
                }

                if (allowInstantJump && gamepad.jump.WasPressed)
                {
                    states.idle.jumpAnticipated = true;
                    states.current = states.idle;
                    return;
                }
                
                
                switch (subState)
                {
                    case SubState.In:
                        // In ends once the animator is not transitioning and is no longer in the
                        // sit-in state.
                        if (!parameters.isInTransition()
                             && !parameters.isInState(AnimatorParameters.sitInHash))
                        {
                            // Transition
                            goToSubstate(SubState.Loop);
                        }
                        break;
                    
                    case SubState.Loop:
                        // The threshold is 90% of owner.minGamepadInput: with 0.1, a stick value
                        // of 0.09 already wakes the player. Holding jump or yap also wakes the
                        // player.
                        if (Mathf.Abs(gamepad.leftStickX) >= owner.minGamepadInput*0.9f
                            || Mathf.Abs(gamepad.leftStickY) >= owner.minGamepadInput*0.9f
                            || gamepad.jump
                            || gamepad.yap)
                        {
                            // sitting is cleared when Out starts, not only on state exit.
                            parameters.sitting = false;
                            goToSubstate(SubState.Out);
                        }
                        else
                        {
                            updateRandomEvents();
                        }

                        break;
                    
                    case SubState.Out:
                        if (!parameters.isInTransition()
                            && !parameters.isInState(AnimatorParameters.sitOutHash))
                        {
                            // Transition
                            states.current = states.idle;
                        }

                        break;
                }
                
            }

            private void planNextRandomEvent()
            {
                // nextEventTime is measured on the timeInState clock: at timeInState 3 with the
                // default 5 to 10 range, the next event lands between 8 and 13.
                nextEventTime = timeInState + UnityEngine.Random.Range(randomEventIntervalMin, randomEventIntervalMax);
            }

            private void updateRandomEvents()
            {
                if (timeInState > nextEventTime)
                {
                    // The random value is written to the animator before the trigger fires.
                    parameters.random = UnityEngine.Random.value;
                    parameters.triggerSittingRandomEvent();
                    planNextRandomEvent();
                }
            }

            public override bool canOpenSeasonSelector()
            {
                return true;
            }

            public override bool canYap()
            {
                return true;
            }
        }
    }
}
