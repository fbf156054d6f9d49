/*
 * Holds the player inside a vortex object. Each update lets the vortex read move input, copies the
 * vortex impulse into the player's velocity and facing, and pins the player to the vortex
 * position. A jump press that canExpulse accepts launches the player with that impulse and passes
 * bounce settings to the fall state. vortexGrabEvent must be set before entry. The elementsToHide
 * objects are deactivated for the stay and reactivated on exit.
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
        protected class StateInsideVortex : State
        {
            public bool allowAirControl;
            public bool enterStateRegardlessPower;
            public VortexGrabEvent vortexGrabEvent { get; set; }
            public GameObject[] elementsToHide;

            /// <summary>
            /// Taken from vortexGrabEvent on entry and cleared on exit together with it.
            /// </summary>
            private PlayerVortex vortex;
            
            public override void onStateEnter()
            {
                base.onStateEnter();
                vortex = vortexGrabEvent.vortex;
                vortex.onPlayerEnter();
                // Unsticking stops the stick system from holding the player to an edge while the
                // vortex drives the position.
                stick.unstick();
                parameters.triggerInsideGpe();
                foreach (GameObject elementToHide in elementsToHide)
                {
                    elementToHide.SetActive(false);
                }
            }

            public override void onStateExit()
            {
                base.onStateExit();

                foreach (GameObject elementToHide in elementsToHide)
                {
                    elementToHide.SetActive(true);
                }
                vortexGrabEvent = null;
                vortex = null;
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                vortex.handleMoveInput();

                owner.velocity = vortex.getImpulseDirection() * vortex.getImpulseSpeed();
                // Facing follows the sign of the horizontal impulse, and a zero horizontal part
                // faces left.
                owner.forceFacingRight(Vector2Extensions.dot(owner.velocity, Vector2.right) > 0f);
                    
                owner.transform2D.position = vortex.transform.position2d();

                if (gamepad.jump.WasPressed && vortex.canExpulse())
                {
                    owner.velocity = vortex.getImpulseDirection() * vortex.getImpulseSpeed();
                    owner.forceFacingRight(Vector2Extensions.dot(owner.velocity, Vector2.right) > 0f);
                    vortex.checkPositionReinit();
                    
                    // With allowAirControl off, float.MaxValue keeps air control locked for the
                    // whole fall; otherwise the lock lasts 1. Unlike the bounce state, isJump is
                    // not set here.
                    states.fall.param.bounceAirControlLockDuration = (allowAirControl) ? 1f : float.MaxValue;
                    states.fall.param.isBounce = true;
                    states.fall.param.bounceContext = vortex.getCurveType();
                    states.fall.param.useCustomGravityMultiplier = true;
                    states.fall.param.customGravityMultiplier = vortex.getGravityMultiplier();
                    
                    states.current = states.fall;

                }

                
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
