using System;
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
    public abstract partial class PlayerController
    {
        protected partial class StateIdle
        {
            [Header("Run")]
            public FloatRange runSpeed = new FloatRange(2f, 8f);
            public float runSpeedFactorMud = .5f;
            [Tooltip("Distance into the fog over which fogSlowCurve is read.")]
            public float fogSlowDistance = 3f;

            [Header("Jump")]
            public float jumpSpeed = 10f;
            public float jumpSpeedFactorMud = .7f;

            [SerializeField, Range(0f, 1f)]
            private float m_accelerationSmoothFactor = .1f;
            [SerializeField, Range(0f, 1f)]
            private float m_accelerationSmoothFactor_ice = .03f;
            [SerializeField, Range(0f, 1f)]
            private float m_decelerationSmoothFactor = .2f;
            [SerializeField, Range(0f, 1f)]
            private float m_decelerationSmoothFactor_ice = .03f;
            [SerializeField, Range(0f, 1f)]
            private float m_decelerationSmoothFactorWhileFastUTurn = .1f;
            [SerializeField, Range(0f, 1f)]
            private float m_decelerationSmoothFactorWhileDrifting = .06f;
            [SerializeField, Range(0f, 1f)]
            private float m_decelerationSmoothFactorWhileDrifting_ice = .02f;

            [SerializeField]
            private float m_runDelayToAllowDrift = .5f;
            [SerializeField]
            private float m_runDelayToAllowDrift_ice = .3f;
            [SerializeField, Range(0f, 1f)]
            private float m_minSpeedFactorForDrift = .8f;
            [SerializeField, Range(0f, 1f)]
            private float m_minSpeedFactorForDrift_ice = .6f;
            [SerializeField]
            private float m_speedPercRestoreAfterFastUTurn = .5f;

            private float runSpeedFactor = 1f;
            private float jumpSpeedFactor = 1f;

            private void updateMove(float _dt)
            {
                // No turning while the take-off is pending, so the U-turn clip cannot cut the jump.
                if (!jumpRequested)
                {
                    owner.updateFlip(owner.inputFactor);
                }

                // From the start of a U-turn until its clip reaches the EndUturn event, input is
                // ignored and the character brakes.
                float input = owner.canMoveOnUturn ? owner.inputFactor : 0f;
                float targetSpeed = 0f;
                if (Mathf.Abs(input) > 0f)
                {
                    targetSpeed = Mathf.Sign(input) * runSpeed.lerp(Mathf.Abs(input)) * runSpeedFactor;
                    idleTime = 0f;
                }

                // Walking deeper into fog slows down along fogSlowCurve, read at the depth past the
                // entrance over fogSlowDistance. Walking out of it is not slowed.
                if (owner.isOnFog && Mathf.Sign(input) != owner.fogRepealDirection)
                {
                    float depth = owner.fogRepealDirection < 0f
                        ? transform2D.position.x - owner.fogEntranceX
                        : owner.fogEntranceX - transform2D.position.x;
                    targetSpeed *= fogSlowCurve.Evaluate(Mathf.Clamp01(depth / fogSlowDistance));
                }

                // Speeding up in the same direction uses the acceleration factor, anything else the
                // deceleration factor. Factors are per 60 Hz frame: 0.1 closes 10% of the gap.
                bool accelerate = Mathf.Abs(targetSpeed) > Mathf.Abs(speed) && targetSpeed * speed >= 0f;
                float smoothFactor = accelerate ? accelerationSmoothFactor : decelerationSmoothFactor;
                speed += (targetSpeed - speed) * Mathf.Clamp01(smoothFactor * _dt * 60f);

                Vector2 pos, normal;
                if (!stick.moveAlongEdge(speed * _dt, speed, true, out pos, out normal))
                {
                    // Ran off the end of the shape: fall on with the speed along the last edge.
                    // A jump pressed within the first 0.15 s still takes off.
                    transform2D.position = pos;
                    owner.velocity = edgeDir * speed;
                    states.fall.param.isLeavingLedge = true;
                    states.fall.param.lastChanceJumpDuration = .15f;
                    states.current = states.fall;
                    return;
                }
                transform2D.position = pos;
                transform2D.up = normal;

                if (owner.isStickingOnWater)
                {
                    states.swim.comingFromGround = true;
                    states.current = states.swim;
                }
            }

            private void checkJump(float _dt)
            {
                // The take-off normally comes from the jump clip's Jump event. If the clip is cut
                // before it, the jump goes off after half a second anyway.
                if (jumpRequested)
                {
                    jumpPressedTime += _dt;
                    if (jumpPressedTime > .5f)
                    {
                        doJump();
                    }
                    return;
                }

                if (gamepad.jump.WasPressed || jumpAnticipated)
                {
                    startJump();
                }
            }

            /// <summary>
            /// Plays the take-off. The character leaves the ground in doJump, on the clip's Jump
            /// event.
            /// </summary>
            public void startJump()
            {
                jumpRequested = true;
                jumpPressedTime = 0f;
                isDrifting = false;
                elapsedTimeForStopAnim = 0f;
                parameters.isJumping = true;
                animator.CrossFadeInFixedTime(AnimatorParameters.jumpLoopHash, .1f, 0, 0f);
            }

            public void doJump()
            {
                if (!jumpRequested)
                {
                    return;
                }
                jumpRequested = false;
                // The event can arrive after the state that asked for the jump was left.
                if (states.current != states.idle && states.current != states.fall)
                {
                    return;
                }

                Vector2 velocity = stick.isSticked ? owner.actualVelocity : owner.velocity;
                if (!jumpTransferVelocityY)
                {
                    velocity.y = 0f;
                }

                // On the ground the take-off leans from gravity up toward the surface normal by
                // jumpSlopeInfluence.
                Vector2 up = stick.isSticked
                    ? owner.upGravity.lerpDirection(transform2D.up, jumpSlopeInfluence)
                    : owner.upGravity;
                float impulse = jumpSpeed * jumpSpeedFactor;
                float ceilingHeight;
                bool lowCeiling = owner.checkRoomForJump(impulse, out ceilingHeight);
                if (lowCeiling)
                {
                    // Only as high as the ceiling allows; fall then skips the held-jump boost.
                    impulse = owner.getJumpImpulseFromHigh(ceilingHeight);
                }

                owner.velocity = velocity + up * impulse;
                states.fall.param.isJump = true;
                states.fall.param.lowCeiling = lowCeiling;
                states.fall.param.takeOffPhase = false;
                states.current = states.fall;
            }

            /// <summary>
            /// The platform under the character explodes and throws it off at once, without
            /// waiting for the take-off in the clip.
            /// </summary>
            public void jumpFromUnstickPlatformEvent()
            {
                states.current = states.idle;
                jumpRequested = true;
                states.fall.param.isJumpPlayAnim = true;
                doJump();
            }

            /// <summary>
            /// False when a ceiling is so close that the jump cast cannot rise one body radius.
            /// </summary>
            public bool isCeilingHighEnoughForJump(float _jumpSpeed)
            {
                float ceilingHeight;
                if (!owner.checkRoomForJump(_jumpSpeed, out ceilingHeight))
                {
                    return true;
                }
                return ceilingHeight - owner.jumpShapeRadius > stick.radius;
            }

            public void onStartUTurn()
            {
                // Turning above the drift speed is a skid: it brakes with its own factor and gives
                // back part of the speed once the clip reaches its EndUturn event.
                bool highSpeed = isDrifting || parameters.normalized2DSpeed.x > minSpeedFactorForDrift;
                owner.uTurnType = highSpeed ? UTurnType.HighSpeed : UTurnType.Normal;
                uTurnRestoreSpeed = Mathf.Abs(speed);
                isDrifting = false;
                elapsedTimeForStopAnim = 0f;
                if (highSpeed)
                {
                    parameters.triggerUTurnRun();
                }
                else
                {
                    parameters.triggerUTurn();
                }
            }

            public void onEndUTurn()
            {
                parameters.resetTriggerUTurn();
                parameters.resetTriggerUTurnRun();
                if (owner.uTurnType != UTurnType.HighSpeed)
                {
                    return;
                }
                owner.uTurnType = UTurnType.Normal;
                // isFacingRight keeps the old facing until the turn is over, so the new direction
                // is its opposite.
                speed = (owner.isFacingRight ? -1f : 1f) * uTurnRestoreSpeed * speedPercRestoreAfterFastUTurn;
            }
        }
    }
}
