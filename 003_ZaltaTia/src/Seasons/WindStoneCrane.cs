/*
 * Crane variant of the wind stone with a second animator for the crane's movement. After the base
 * init, it picks stuck idle or an instant move up from the repair state. Each repairStep call
 * counts one step, and the call that reaches repairStepCount at once makes the twist available and
 * moves the crane up, with no on-screen coroutine. CS_doRepairedSequence is the entry point for a
 * step and works only in play mode.
 */
using System;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class WindStoneCrane : BaseWindStone
    {
        [Serializable]
        public class AnimMoveParams
        {
            public static readonly int stuckIdle = Animator.StringToHash("stuck idle");
            public static readonly int moveUp = Animator.StringToHash("move up");
            public static readonly int moveUpInstant = Animator.StringToHash("move up instant");
            public static readonly int shakeOnWind = Animator.StringToHash("shake on wind");

            public Animator animator;

            public void setTrigger(int _trigger)
            {
                animator.SetTrigger(_trigger);
            }
        }

        [FlattenAttribute]
        public AnimMoveParams animMoveParams;

        /// <summary>
        /// Returns BranchId.B, which doWindReleaseSequence records as completed.
        /// </summary>
        protected override BranchId branchId
        {
            get
            {
                return BranchId.B;
            }
        }

        #region init
        protected override void onInitFromContext(InitContext _context)
        {
            base.onInitFromContext(_context);

            switch (_context)
            {
                // Repaired and released stones both end up moved up. Only an unrepaired stone
                // restored from the archive stays in stuck idle.
                case InitContext.Archive:
                    if (windReleased)
                    {
                        animMoveParams.setTrigger(AnimMoveParams.moveUpInstant);
                    }
                    else if (repaired)
                    {
                        animMoveParams.setTrigger(AnimMoveParams.moveUpInstant);
                    }
                    else
                    {
                        animMoveParams.setTrigger(AnimMoveParams.stuckIdle);
                    }
                    break;
                case InitContext.Scratch:
                    animMoveParams.setTrigger(AnimMoveParams.stuckIdle);
                    break;
                case InitContext.SkipToComplete:
                case InitContext.SkipToNightmareDone:
                    animMoveParams.setTrigger(AnimMoveParams.moveUpInstant);
                    break;
            }
        }
        #endregion

        #region repair
        protected override void repairStep(int _index)
        {
            if (repaired)
            {
                return;
            }

            ++repairStepDone;
            writeArchive();

			feedbackPlayer.stop(Feedback.bank.generic.highlightInteraction, false);
            // Unlike the base, every step plays activate 3, whatever the count.
            animParams.setTrigger(AnimParams.activate3Hash);

            if (repaired)
            {
                animParams.setTrigger(AnimParams.releaseReady);

                enableTwistReleaseTrigger(true);
                // Sets the subject inactive instead of showing the stone. From the Invalid start
                // state this unregisters any release camera subject.
                goToSubjectState(SubjectState.Inactive);
                animMoveParams.setTrigger(AnimMoveParams.moveUpInstant);
            }
        }


        public void CS_doRepairedSequence()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            // The index passed is not read by this override. Each call adds one step, so with
            // repairStepCount 3 it takes three calls.
            this.repairStep(1);
        }

        #endregion
    }
}
