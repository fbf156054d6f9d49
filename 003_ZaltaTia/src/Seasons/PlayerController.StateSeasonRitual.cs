/*
 * Floats the player from its current position to the ritual stele's centre anchor and opens the
 * season orb once the player arrives. The move lasts distance divided by reachLevitatePosSpeed
 * seconds and is eased by MathfExt.smooth. isReadyForSeasonRitual reports arrival.
 * seasonRitualBegin assigns the stele and enters the state, seasonRitualEnd leaves to fall, and
 * the orb is hidden on exit.
 */
using System;
using FarseerPhysics.Common;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected class StateSeasonRitual : State
        {
            public RitualStele stele { get; set; }
            public Season season { get; set; }
            public float reachLevitatePosSpeed = 5f;
            
            // Stele ritual
            private SeasonsOrb seasonOrb;
            private float positionReachTime;
            private float positionReachTimeElapsed;
            private bool positionReached;
            private Vector2 startPosition;
            private Vector2 endPosition;
            
            public override void onStateEnter()
            {
                base.onStateEnter();
                seasonOrb = owner.seasonOrb;
                positionReached = false;
                startPosition = owner.transform2D.position;
                endPosition = stele.ritualCenterAnchor.position;
                float distance = Vector2.Distance(startPosition, endPosition);
                // 2.5 units at the default speed of 5 take 0.5 s.
                positionReachTime = distance / reachLevitatePosSpeed;
                positionReachTimeElapsed = 0f;
                parameters.triggerLevitate();
            }
            
            
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                if (!positionReached)
                {
                    positionReachTimeElapsed += _dt;
                    
                    // Clamping elapsed time to positionReachTime makes the final lerp land exactly
                    // on endPosition.
                    if (positionReachTimeElapsed > positionReachTime) 
                    {
                        positionReachTimeElapsed = positionReachTime;
                        positionReached = true;
                    }

                    owner.transform2D.position = Vector2.Lerp(startPosition, endPosition, MathfExt.smooth(positionReachTimeElapsed / positionReachTime));
                    
                    // The orb is shown once, on the frame arrival is detected, because
                    // positionReached then skips this whole branch.
                    if (positionReached)
                    {
                        seasonOrb.show(owner.powersToSeasons);
                    }
                }
                
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                seasonOrb.hide();
            }

            /// <summary>
            /// The stele is stored on states.seasonRitual before the switch, because onStateEnter
            /// reads stele.ritualCenterAnchor.
            /// </summary>
            public void seasonRitualBegin(RitualStele _stele)
            {
                states.seasonRitual.stele = _stele;
                states.current = states.seasonRitual;
            }

            public bool isReadyForSeasonRitual
            {
                get { return positionReached; }
            }
            
            

            public void seasonRitualEnd()
            {
                // The fall state is entered with isJump cleared.
                owner.states.fall.param.isJump = false;
                owner.states.current = owner.states.fall;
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
