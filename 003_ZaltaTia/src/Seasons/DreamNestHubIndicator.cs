/*
 * Shows whether the dream quest named by questId is completed by driving an animator, a looping
 * feedback and, for the final dream, the link to a portal. Start reads the current save and
 * applies the matching state instantly. Afterwards the two CS_ methods can move the indicator to
 * Active or ActiveOpeningPortal, which animates through the activate trigger instead of jumping.
 * goToState is the one place a state is applied, and it does nothing when asked for the state
 * already held.
 */
using UnityEngine;
using System;
using Swing;

namespace ZaltaTia.Seasons
{
    //----------------------------------------------------------------------------------------------------------------

    //ABSTRACT
    //----------------------------------------------------------------------------------------------------------------

    /** Behaviour abstract class */
    public abstract class DreamNestHubIndicator : BaseMonoBehaviour
    {
        public QuestId questId;

        enum State
        {
            Invalid,
            Inactive, //alpha 0
            Active, //alpha 1
            ActiveOpeningPortal //alpha 1
        }

        /// <summary>
        /// Starts as Invalid, the enum's default value, so the first goToState from Start always
        /// applies its state.
        /// </summary>
        State state;

        [Serializable]
        public class AnimParams
        {
            public Animator animator;
            public static readonly int inactive = Animator.StringToHash("idle inactive");
            public static readonly int active = Animator.StringToHash("idle active");
            public static readonly int activateTrigger = Animator.StringToHash("activate");

            public void setTrigger(int _hash)
            {
                animator.SetTrigger(_hash);
            }

            public void playState(int _hash)
            {
                animator.Play(_hash);
            }
        }
        public AnimParams animParams;
        [Tooltip("the portal the indicator will reveal")]
        public DreamNestPortal portal;
        [Tooltip("the link to that portal")]
        public DreamNestHubIndicatorLink link;

        [Header("internal")]
        public FeedbackPlayer feedbackPlayer;
        [Asset]
        public DreamNestHubIndicatorFeedbackBank bank;

        //----------------------------------------------------------------------------------------------------------------


        protected override void Start()
        {
            base.dummy_Start();

            if( GameSave.current.isCompleted(questId.quest, questId.branch))
            {
                // The portal-opening variant needs at least four completed collectable-dream trunk
                // branches and part 2 complete; e.g. three dreams with part 2 done still gives
                // plain Active.
                bool isFinalDream = GameSave.current.countCompleted(Quest.BranchCollectableDream, (int)QuestBranch.Trunk) >= 4 && GameSave.current.part2Complete;

                goToState(isFinalDream ? State.ActiveOpeningPortal : State.Active, true);
            }
            else
            {
                goToState(State.Inactive, true);
            }
        }
        void goToState(State _state, bool _instant = false)
        {
            if (_state == state)
                return;

            state = _state;

            switch (state)
            {
                case State.Active:
                case State.ActiveOpeningPortal:
                    // The instant path, used from Start, jumps straight to the active idle so an
                    // already completed dream does not replay its activation; otherwise the
                    // activate trigger animates the change.
                    if (_instant)
                        animParams.playState(AnimParams.active);
                    else
                        animParams.setTrigger(AnimParams.activateTrigger);

                    // Only the portal-opening state switches the link on; plain Active leaves the
                    // link as it is.
                    if(state == State.ActiveOpeningPortal)
                    {
                        link.setActive(true);
                    }

                    // dreamDone starts for both active states and is stopped only by going
                    // Inactive.
                    feedbackPlayer.play(bank.dreamDone);

                    break;

                case State.Inactive:
                    // Inactive always jumps straight to its idle, whatever _instant says.
                    animParams.playState(AnimParams.inactive);

                     feedbackPlayer.stop(bank.dreamDone);

                    break;
            }
        }

        public void CS_activePortal()
        {
            // Outside play mode these entry points return without touching the state.
            if (!Application.isPlaying)
                return;

            goToState(State.ActiveOpeningPortal);
        }

        public void CS_activateIndicator()
        {
            if (!Application.isPlaying)
                return;

            goToState(State.Active);
        }
    }
    //----------------------------------------------------------------------------------------------------------------
}
