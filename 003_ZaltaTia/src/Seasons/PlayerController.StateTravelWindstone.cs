/*
 * Runs a wind stone journey as a coroutine started on entry. It fades to white and shows a loading
 * screen. It then streams to the branch hub if the branch's nightmare quest is completed, or to
 * the nightmare hub otherwise. Next it places the player at that hub's entrance and fades back in.
 * Control passes to fall before the coroutine ends, and its last step hides the exit wind stone
 * one second later. eventParam must be set before entry and is cleared on exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FarseerPhysics.Common;
using ZaltaTia;
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected class StateTravelWindStone : State
        {
            public FeedbackController enterFeedback;
            public FeedbackController exitFeedback;
            public WindStoneTravelEvent eventParam { get; set; }
            
            public override void onStateEnter()
            {
                base.onStateEnter();
                // The state is not a MonoBehaviour, so the coroutine runs on the owner.
                owner.StartCoroutine(travelWindstoneSequence());
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                eventParam = null;
            }

            private IEnumerator travelWindstoneSequence()
            {
                // StartCoroutine runs this part at once, before the first yield, so branch and
                // completion are read while eventParam is still set.
                BranchId branchId = eventParam.branchId;
                bool alreadyDone = GameSave.current.isCompleted(Quest.BranchNightmare, branchId);
                owner.stick.unstick();

                if (enterFeedback)
                {
                    Manager.feedback.play(enterFeedback, transform3D.position, owner);
                }

                owner.hideDuringTravelRibbonBegin();
                yield return Manager.ui.fade.fadeOut(2f, true, effectType: UIFadeEffect.Type.WhiteFade);

                Manager.ui.loadingScreen.show(branchId == BranchId.B || branchId == BranchId.D);


                RegionId regionTarget = (alreadyDone) ? RegionId.BranchHub : RegionId.BranchNightmare;

                RegionId regionFrom = Manager.main.playerRegionId;
                // When already in the target region, the transition is given no source region.
                if (regionTarget == regionFrom)
                {
                    yield return Manager.streaming.transitionToRegion(null, regionTarget);
                }
                else
                {
                    yield return Manager.streaming.transitionToRegion(regionFrom, regionTarget);
                }

                WindStoneTravel exitTravel;
                if (alreadyDone)
                {
                    exitTravel = Manager.gameplay.hub.getEntrance(branchId);
                }
                else
                {
                    exitTravel = Manager.gameplay.nightmareHub.getEntrance();
                }
                exitTravel.show(true);
                // Only the not-yet-completed path plays the nightmare hub's entrance sequence.
                if (!alreadyDone)
                {
                    Manager.gameplay.nightmareHub.makePlayerEntranceSequence(branchId);
                }
                owner.transform.position2d(exitTravel.transform.position2d());
                owner.forceFacingRight(exitTravel.facingRightHint);
                // The subject is told of the teleport after the new position and facing are set.
                owner.subject.onTeleport();
                yield return Wait.forSeconds(.5f);
                Manager.ui.loadingScreen.hide();

                yield return Manager.ui.fade.fadeIn(2f, true, effectType: UIFadeEffect.Type.WhiteFade);
                if (exitFeedback)
                {
                    Manager.feedback.play(exitFeedback, transform3D.position, owner);
                }

                owner.hideDuringTravelRibbonEnd();

                // The state changes here, so the last wait and the hide run after the state has
                // already been left.
                states.current = states.fall;

                yield return Wait.forSeconds(1);
                exitTravel.hide(false);
            }

            public override bool canOpenSeasonSelector()
            {
                return false;
            }
            
            public override bool canYap()
            {
                return false;
            }
        }
    }
}
