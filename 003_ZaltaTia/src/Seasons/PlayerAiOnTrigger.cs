/*
 * Lets a trigger volume script the player through the AI device. When a player enters, the set
 * conditions are checked and the selected actions (walk, jump, yap, sit, speed change) are written
 * to the AI's raw device. Control can be taken before the actions and released after them. With
 * triggerAgainOnStim, the trigger subscribes to the AI's stim callback while the player is inside,
 * so each Enter stim reruns the actions with the stim condition met.
 */
using System;
using InControl.Engine.Swing;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class PlayerAiOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
    {
        /// <summary>
        /// Each flag is one bit at the position of the matching Action or Condition value, so
        /// hasFlag can test a mask by shifting the enum value.
        /// </summary>
        [Flags]
        public enum ActionMask
        {
            Jump = 1 << (int)Action.Jump,
            WalkLeft = 1 << (int)Action.WalkLeft,
            WalkRight = 1 << (int)Action.WalkRight,
            WalkStop = 1 << (int)Action.WalkStop,
            WalkSameDir = 1 << (int)Action.WalkSameDir,
            WalkOppositeDir = 1 << (int)Action.WalkOppositeDir,
            Yap = 1 << (int)Action.Yap,
            ChangeWalkSpeed = 1 << (int)Action.ChangeWalkSpeed,
            Sit = 1 << (int)Action.Sit,
        }

        public enum Action
        {
            Jump,
            WalkLeft,
            WalkRight,
            WalkStop,
            WalkSameDir,
            WalkOppositeDir,
            Yap,
            ChangeWalkSpeed,
            Sit,
        }


        [Flags]
        public enum ConditionMask
        {
            FacingRight = 1 << (int)Condition.FacingRight,
            FacingLeft = 1 << (int)Condition.FacingLeft,
            TriggeredFromStim = 1 << (int)Condition.TriggeredFromStim,
            ControlledByAi = 1 << (int)Condition.ControlledByAi,
        }

        public enum Condition
        {
            FacingRight,
            FacingLeft,
            TriggeredFromStim,
            ControlledByAi,
        }
        
        #region fields

        public ActionMask actions;
        public ConditionMask conditions;
        public bool autoTakeControl;
        public bool autoReleaseControl;
        public bool triggerAgainOnStim;
        /// <summary>
        /// Magnitude used by ChangeWalkSpeed; its sign is ignored.
        /// </summary>
        public float actionValue;

        #endregion


        void IEventListener<TriggerData>.onEvent(TriggerData _event)
        {
            var player = _event.activator.GetComponent<PlayerController>();

            switch (_event.state) {
                case TriggerData.State.Enter:
                    trigger(player);
                    // Subscribed on Enter and removed on Exit, so stims rerun the trigger only
                    // while the player is inside; other trigger states are ignored.
                    if (triggerAgainOnStim) {
                        player.ai.onStimCallback += onStimCallback;
                    }
                    break;
                case TriggerData.State.Exit:
                    if (triggerAgainOnStim) {
                        player.ai.onStimCallback -= onStimCallback;
                    }
                    break;
                default:
                    return;
            }
        }

        private void onStimCallback(PlayerController _player)
        {
            trigger(_player, true);
        }


        private void trigger(PlayerController _player, bool _isTriggeredFromStim = false)
        {
            PlayerAI ai = _player.ai;

            // Every set condition must hold or nothing happens; with both facing flags set the
            // check can never pass.
            if ((conditions.hasFlag(Condition.FacingLeft)) && _player.isFacingRight) {
               return;
            }
            if ((conditions.hasFlag(Condition.FacingRight)) && ! _player.isFacingRight) {
                return;
            }
            if ((conditions.hasFlag(Condition.TriggeredFromStim)) && ! _isTriggeredFromStim) {
                return;
            }
            if ((conditions.hasFlag(Condition.ControlledByAi)) && ! ai.isInControl) {
                return;
            }


            // ControlOnTrigger maps to the wait state, whose entry resets the device inputs before
            // the actions below write to them.
            if (autoTakeControl && ! ai.isInControl) {
                ai.beginControl(PlayerAI.Mode.ControlOnTrigger);
            }

            // Actions run in enum order and later stick writes win: WalkLeft together with
            // WalkStop leaves 0.
            if (actions.hasFlag(Action.Jump)) {
                ai.raw.setButtonDown(InControl.InputControlType.Action1);
            }
            if (actions.hasFlag(Action.WalkLeft)) {
                ai.raw.inputs.leftX = -1;
            }
            if (actions.hasFlag(Action.WalkRight)) {
                ai.raw.inputs.leftX = 1;
            }
            if (actions.hasFlag(Action.WalkStop)) {
                ai.raw.inputs.leftX = 0;
            }
            if (actions.hasFlag(Action.WalkSameDir)) {
                ai.raw.inputs.leftX = _player.isFacingRight ? 1 : -1;
            }
            if (actions.hasFlag(Action.WalkOppositeDir)) {
                ai.raw.inputs.leftX = _player.isFacingRight ? -1 : 1;
            }
            if (actions.hasFlag(Action.Yap)) {
                ai.raw.setButtonDown(InControl.InputControlType.Action3);
            }
            // Keeps the current direction and replaces only the speed: leftX -1 with actionValue
            // 0.3 becomes -0.3; a stick at rest stays 0.
            if (actions.hasFlag(Action.ChangeWalkSpeed)) {
                if (Math.Abs(ai.raw.inputs.leftX) > 1e-6) {
                    ai.raw.inputs.leftX = (ai.raw.inputs.leftX > 0 ? 1 : -1) * Mathf.Abs(actionValue);
                }
            }
            if (actions.hasFlag(Action.Sit)) {
                _player.requireSit();
            }


            // Runs after the actions so one call can take control, act and release; endControl
            // falls back to giveControlBack when the mode stack is empty.
            if (autoReleaseControl && ai.isInControl) {
                ai.endControl();
            }
        }
    }

    public static class ActionMaskExtensions
    {
        /// <summary>
        /// Example: Action.WalkRight is 2, so the tested bit is 1 &lt;&lt; 2 = 4, matching
        /// ActionMask.WalkRight.
        /// </summary>
        public static bool hasFlag(this PlayerAiOnTrigger.ActionMask _this, PlayerAiOnTrigger.Action _flag)
        {
            return BitMaskUtility.hasFlag((int)_this, 1 << (int)_flag);
        }
    }

    public static class ConditionMaskExtensions
    {
        public static bool hasFlag(this PlayerAiOnTrigger.ConditionMask _this, PlayerAiOnTrigger.Condition _flag)
        {
            return BitMaskUtility.hasFlag((int)_this, 1 << (int)_flag);
        }
    }
}
