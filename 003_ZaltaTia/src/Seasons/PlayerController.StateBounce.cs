/*
 * Moves the player from where the bounce started onto the bounce point over a short fixed landing
 * time. It then launches the player along the bounce impulse and hands control to the fall state.
 * Before the switch, the fall state's param block is filled so it knows the fall is a bounce, how
 * long air control stays locked and which gravity to use. The bounce event must be assigned before
 * entry and is cleared on exit.
 */
using System;
using FarseerPhysics.Common;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using Swing.Farseer;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected class StateBounce : State
        {
            public float airControlLockDuration = 1f;
            
            public BounceEvent bounce;
            private Vector2 bounceInitPos;
            /// <summary>
            /// Five frames at 60 per second, about 0.083 s.
            /// </summary>
            private const float landingAnimLength = 5f/60f;

            public override void onStateEnter()
            {
                base.onStateEnter();
                bounceInitPos = transform2D.position;
                // Facing changes only when the impulse's horizontal part is more than 0.1 from
                // zero, so a near-vertical bounce keeps the current facing.
                float dot = bounce.impulseDirection.dot(Vector2.right);
                if (!Swing.FloatExtensions.approx(dot, 0f, 0.1f)) owner.isFacingRight = dot > 0f;
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                bounce = null;
            }

            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                // d passes 1 once the landing time is over, and Vector2.Lerp clamps it, so the
                // player rests on bounce.position. At 0.05 s, d is 0.6.
                float d = timeInState / landingAnimLength;
                transform2D.position = Vector2.Lerp(bounceInitPos, bounce.position, d);
                if (timeInState > landingAnimLength)
                {
                    // All fall parameters are written before states.current changes, so they are
                    // set when the fall state takes over.
                    owner.velocity = bounce.impulseDirection * bounce.impulseSpeed;
                    states.fall.param.bounceAirControlLockDuration = airControlLockDuration;
                    states.fall.param.isJump = true;
                    states.fall.param.isBounce = true;
                    states.fall.param.bounceContext = bounce.curveType;
                    states.fall.param.useCustomGravityMultiplier = bounce.useCustomGravityMultiplier;
                    states.fall.param.customGravityMultiplier = bounce.customGravityMultiplier;
                    states.current = states.fall;
                }
            }

            public override bool canOpenSeasonSelector()
            {
                return false;
            }

            public override bool canYap()
            {
                return true;
            }
        }
    }
}
