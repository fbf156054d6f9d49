/*
 * Lifts the player into a levitation pose while the season selector orb is open, steers the orb's
 * selection with a stick, and applies the chosen season. Entry picks a target height based on
 * where the player came from. The update eases toward that height, follows any moving platform the
 * player stood on, and fades out the water buoyancy offset. Releasing the open-selector input
 * either starts a season change, after which the state waits for the transition to finish, or
 * leaves after minimumTimeInState. exitSate then drops the player into fall, and the orb is hidden
 * on exit. canEnter and lastTimeOpened enforce a cooldown, in real time, between openings.
 */
using System;
using System.Linq;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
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
        protected class StateSeasonChange : State
        {
            public float altitude = 1f;
            public float speedToReachAltitude = 1f;
            public float minimumTimeInState = 1f;
            public float minimumGroundTime = 0.5f;
            public float enterCooldown = 0.8f;
            /// <summary>
            /// Fixture of the moving platform the player was stuck on at entry; null otherwise. Set
            /// only on entry and cleared by exitSate.
            /// </summary>
            public Fixture moveRelativeToFixture { get; private set; }
            public bool canEnter
            {
                // Uses realtimeSinceStartup, which ignores Time.timeScale. If the orb was last
                // opened or closed at 10.0 s, a new entry is allowed after 10.8 s with the default
                // 0.8.
                get { return Time.realtimeSinceStartup - lastTimeOpened > enterCooldown; }
            }
            private float lastTimeOpened { get; set; }
            public Param param;
            /// <summary>
            /// Flags set by whoever enters this state; exitSate resets them so the next entry
            /// starts clean.
            /// </summary>
            public struct Param
            {
                public bool comingFromWater;
                public bool comingFromGround;
                public bool openWithRightStick;
                
                public void reset()
                {
                    comingFromWater = false;
                    comingFromGround = false;
                    openWithRightStick = false;
                }
            }
            private bool altitudeDone;
            private Vector2 startPosition;
            private Vector2 targetPosition;
            private float timeElapsed;
            private float time;
            private SeasonsOrb seasonOrb;
            private bool seasonChangeTriggerered;

            public override void onStateEnter()
            {
                base.onStateEnter();
                // Necessary to enable new selection opening/close delay
                lastTimeOpened = Time.realtimeSinceStartup; 
                seasonChangeTriggerered = false;
                startPosition = owner.transform2D.position;
                // From ground or water the target is altitude above the start. Otherwise, if the
                // fall state's ground distance is below altitude, the player rises only by the
                // difference: altitude 1 and groundDistance 0.4 give a rise of 0.6. Otherwise the
                // player stays at the same height.
                float y = (param.comingFromGround || param.comingFromWater) // Den ground, macaque scroll ground, charybde airzone-eject
                    ? startPosition.y + altitude // no need to take center collider into account
                    : (states.fall.groundDistance < altitude) 
                        ?  (startPosition.y + altitude - states.fall.groundDistance) // Coming from fall state
                        : startPosition.y; // Coming from wind stone travel
                
                targetPosition = new Vector2(startPosition.x, y);
                // When there is no vertical move, time below comes out as 0, and marking the
                // altitude done keeps the update from dividing timeElapsed by it.
                altitudeDone = y.approx(startPosition.y, 0.000001f);
                timeElapsed = 0f;
                // A 0.6 rise at speedToReachAltitude 1 takes 0.6 s.
                time = Vector2.Distance(startPosition, targetPosition) / speedToReachAltitude;
                moveRelativeToFixture = null;
                // The platform fixture is read before unstick below clears the stick edge, and
                // only for an edge whose material is a moving platform.
                if (owner.stick.isSticked)
                {
                    var se = owner.stick.stickEdge;
                    if (se.gameMaterial.isMovingPlatform) moveRelativeToFixture = se.fixture;
                }
                owner.stick.unstick();

                seasonOrb = owner.seasonOrb;
                seasonOrb.show(owner.powersToSeasons);
                seasonOrb.selectFirstSeasonDependingPlayerPower(owner);
                animator.CrossFade(PlayerController.AnimatorParameters.levitateHash, 0.2f);

                owner.feedbackPlayer.play(Feedback.bank.fox.seasonStasis);
                
            }
            
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                owner.updateOffset(0f, 5f);
                // Move Scrooll km19
                if (moveRelativeToFixture != null && moveRelativeToFixture.owner)
                {
                    startPosition += owner.fixtureDelta;
                    targetPosition += owner.fixtureDelta;
                    var pos = owner.transform.position2d();
                    pos += owner.fixtureDelta;
                    owner.transform.position2d(pos);
                }
                // For swim's fromToGroundDelay after leaving water, the visual offset below is
                // raised linearly from -buoyancyOffset to 0. Halfway through the delay, half the
                // offset remains.
                if (param.comingFromWater && timeInState > states.swim.fromToGroundDelay)
                {
                    param.comingFromWater = false;
                }
            
                if (param.comingFromWater)
                {
                    var pos = owner.visual.transform.localPosition;
                    pos.y = -states.swim.buoyancyOffset * (1f - this.timeInState / states.swim.fromToGroundDelay);
                    owner.visual.transform.localPosition = pos;
                }

                
                if (!altitudeDone)
                {
                    timeElapsed += _dt;
                    // Clamping timeElapsed to time makes the last frame use smooth(1), landing
                    // exactly on targetPosition.
                    if (timeElapsed > time) 
                    {
                        altitudeDone = true;
                        timeElapsed = time;
                    }
                    float factor = ZaltaTia.MathfExt.smooth(timeElapsed / time);
                    owner.transform2D.position = Vector2.Lerp(startPosition, targetPosition, factor);
                }
            
                // Once a season change has been requested, the state stays until the seasons
                // manager stops transitioning.
                if (seasonChangeTriggerered && !Manager.seasons.isTransitioning)
                {
                    exitSate();
                    return;
                }

                // Handles release of the selector input while the orb is open. If a season is
                // selected and it differs from the current one, a change starts and a hero stat is
                // counted. If no season is selected, or it is the current one, the state leaves
                // only after minimumTimeInState, so a quick tap keeps the orb up until then.
                if (seasonOrb.opened && !owner.gamepad.openSeasonSelector && !Manager.seasons.isTransitioning)
                {
                    if (seasonOrb.anySeasonSelected && seasonOrb.seasonSelected != Manager.seasons.season)
                    {
                        Manager.seasons.setSeason(seasonOrb.seasonSelected, owner.feedbackPlayer);
                        Manager.platform.incrementHeroStat(HeroStat.SeasonChange);
                        seasonChangeTriggerered = true;
                    }
                    else if (timeInState > minimumTimeInState)
                    {
                        exitSate();
                        return;
                    }
                }

                // While the input is held, the selection follows the normalized direction of
                // whichever stick opened the selector.
                if (seasonOrb.opened && owner.gamepad.openSeasonSelector && !Manager.seasons.isTransitioning)
                {
                    seasonOrb.selectSeasonDependingStickValue((param.openWithRightStick)
                        ? gamepad.seasonSelectorRightStick.normalized
                        : gamepad.seasonSelectorLeftStick.normalized);
                }
            }

            private void exitSate()
            {
                // Refreshing lastTimeOpened on leaving makes enterCooldown count from the close as
                // well as the open.
                lastTimeOpened = Time.realtimeSinceStartup;
                moveRelativeToFixture = null;
                param.comingFromWater = false;
                // Zero velocity and the fall flags are set before switching, so the player drops
                // from the levitation point without keeping any earlier motion.
                owner.velocity = Vector2.zero;
                owner.states.fall.param.isJump = false;
                owner.states.fall.param.avoidGrab = true;
                owner.states.current = owner.states.fall;
                owner.feedbackPlayer.stop(Feedback.bank.fox.seasonStasis, false);
                param.reset();
            }            

            public override void onStateExit()
            {
                base.onStateExit();
                seasonOrb.hide();
                altitudeDone = false;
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
