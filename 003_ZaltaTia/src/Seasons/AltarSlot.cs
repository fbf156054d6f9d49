/*
 * Turns a slot of the altar on or off, showing or hiding its object and choosing the plug
 * animation. The altar calls activate to set slots and reads isActivated; a rune calls
 * onRuneActivation, which hands the slot to its altar.
 */
using System;
using Boomlagoon.Json;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public static class AltarSlotIdExt
    {
        /// <summary>
        /// One bit per id: One = 1, Two = 2, Three = 4, Four = 8.
        /// </summary>
        public static int toMask(this AltarSlot.Id _this)
        {
            return 1 << (int)_this;
        }
    }

    abstract public class AltarSlot : BaseMonoBehaviour
    {
        // the altar can't be activated as long as every slots are not activated
        // (in editor, set the ID to identify which one is which in the scene)
        public AltarSlot.Id id;

        public bool activeByDefault;

        public enum Id
        {
            One,
            Two,
            Three,
            Four,
        }
        enum State
        {
            Invalid,
            Unactive,
            Active,
        }
        State state;
        [Serializable]
        public class AnimParams
        {
            public static readonly int nakedState = Animator.StringToHash("naked");
            public static readonly int altarPlugState = Animator.StringToHash("altar plug");

            public Animator animator;

            public void playState(int _hash)
            {
                animator.Play(_hash);
            }
        }
        public AnimParams animParams;
        public void activate(bool _value, bool _instant = false)
        {
            goToState(_value ? State.Active : State.Unactive, _instant);
        }
        public bool isActivated { get { return state == State.Active; } }
        /// <summary>
        /// Repeated calls with the same value do nothing; state starts at Invalid, so the first
        /// activate call always applies.
        /// </summary>
        void goToState(State _state, bool _instant)
        {
            if (_state == state) return;
            state = _state;
            switch (state)
            {
                case State.Active:
                    gameObject.SetActive(true);
                    // Instant activation jumps to the "naked" animation state, otherwise the
                    // "altar plug" state plays.
                    animParams.playState(_instant ? AnimParams.nakedState : AnimParams.altarPlugState);
                    break;
                case State.Unactive:
                    gameObject.SetActive(false);
                    break;
            }
        }
        public Altar altar { get; set; }
        /// <summary>
        /// Needs altar to be set, which the owning Altar does in its Start.
        /// </summary>
        public void onRuneActivation(Rune _rune, bool _cutsceneDriven)
        {
            altar.onRuneActivation(this, _cutsceneDriven);
        }
    }
}
