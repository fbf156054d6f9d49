/*
 * Moves the player along the water surface while swimming. Entry computes a buoyancy dip from the
 * downward landing speed; updateEntrance sinks the visual along a sine arc to that depth, then
 * eases it toward the resting surface offset. updateMove maps the left stick to a target speed,
 * smooths the speed with separate acceleration and deceleration factors, and moves the player
 * along the stuck edge. If that move leaves the edge and the player is not sticking on water,
 * control goes to idle. Rotation eases toward the gravity up direction, and exit restores the
 * animator and edge settings.
 */
using System;
using FarseerPhysics.Common;
using InControl;
using Swing;
using ZaltaTia;
using Swing.Farseer;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected class StateSwim : State
        {
            public FloatRange swimSpeed = new FloatRange(2f, 10f);
            public FloatRange swimSurfaceOffset = new FloatRange(0.8f, 2f);
            public float buoyancyBlendSpeed = 2f;
            public float speedToBuoyancyFactor = .1f;
            [Range(0f, 1f)] public float accelerationSmoothFactor = .05f;
            [Range(0f, 1f)] public float decelerationSmoothFactor = .1f;
            [Tooltip("Ignore gamepad input if under this limit")]
            public float minGamepadInput = .1f;
            [Header("Ground Transition")]
            public float fromToGroundDelay = .25f;
            
            // Normal
            [NonSerialized] public float buoyancyOffset;
            /// <summary>
            /// Signed speed along the edge, seeded from the actual horizontal velocity on entry so
            /// the player keeps momentum.
            /// </summary>
            private float speed;
            private bool entranceDone;
            private float buoyancyOffsetMax;
            
            // Macaque
            [NonSerialized] public bool comingFromGround;
            
            public override void onStateEnter()
            {
                base.onStateEnter();
                animator.SetBool(AnimatorParameters.swimmingHash, true);
                stick.ignoreNotCrossingWall = true;

                startEntrance();
                speed = owner.actualVelocity.x;
                buoyancyOffset = 0f;
                // A landing at -12 vertical speed with factor 0.1 gives 1.2, inside the 0.8 to 2
                // range. A landing at -4 gives 0.4, which is raised to 0.8.
                buoyancyOffsetMax = Mathf.Clamp(-owner.actualVelocity.y * speedToBuoyancyFactor, swimSurfaceOffset.min, swimSurfaceOffset.max);
                
                // Runs one step during entry, so the offset and edge position apply on the entry
                // frame.
                updateSwimCollideEdge(Time.deltaTime);

                owner.feedbackPlayer.play(Feedback.bank.fox.enterInWater);
            }
            
            public override void onStateExit()
            {
                base.onStateExit();
                
                stick.ignoreNotCrossingWall = false;
                
                animator.SetBool(AnimatorParameters.swimmingHash, false);
                animator.CrossFade(AnimatorParameters.moveHash, 0.2f);
                animator.CrossFade(AnimatorParameters.outSwimHeadHash, 0.2f, 1);
                owner.setNextRandomAnimEventTime(2);
                comingFromGround = false;
                
                owner.endUTurn(true);
                owner.feedbackPlayer.play(Feedback.bank.fox.enterInWater);
                owner.feedbackPlayer.stop(Feedback.bank.fox.swim, false);
            }
            
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                updateSwimCollideEdge(_dt);
            }

            private void updateSwimCollideEdge(float _dt)
            {
                updateEntrance();
                updateMove(_dt);
            }

            private void startEntrance()
            {
                buoyancyOffset = 0f;
                entranceDone = false;
            }
            
            private void updateEntrance()
            {
                if (entranceDone) return;
                // The first 0.5/buoyancyBlendSpeed seconds (0.25 s at 2) follow the rising quarter
                // of a sine wave. The clamped phase reaches 0.5 at that time, so sin(π/2) gives
                // the full buoyancyOffsetMax.
                if (timeInState > (.5f / buoyancyBlendSpeed))
                {
                    // After the peak, the offset closes a fraction Time.deltaTime *
                    // buoyancyBlendSpeed of its gap to swimSurfaceOffset.min each frame. It is
                    // snapped to min and the entrance marked done if it passes below min.
                    buoyancyOffset += (swimSurfaceOffset.min - buoyancyOffset) * Time.deltaTime * buoyancyBlendSpeed;
                    if (buoyancyOffset < swimSurfaceOffset.min)
                    {
                        entranceDone = true;
                        buoyancyOffset = swimSurfaceOffset.min;
                    }
                }
                else
                {
                    buoyancyOffset = Mathf.Sin(Mathf.Clamp01(timeInState * buoyancyBlendSpeed) * Mathf.PI) * buoyancyOffsetMax;
                }
                applyOffset();
            }
            
            private void applyOffset()
            {
                var pos = owner.visual.transform.localPosition;
                // The visual is lowered by the offset in local space; the physics position is
                // unchanged.
                pos.y = -buoyancyOffset;
                owner.visual.transform.localPosition = pos;
            }

            
            private void updateMove(float _dt)
            {
                // For fromToGroundDelay seconds after arriving from the ground, input is blocked
                // and the target speed is the idle run maximum in the facing direction.
                if (comingFromGround && timeInState > states.swim.fromToGroundDelay)
                {
                    comingFromGround = false;
                }

                bool blockMove = comingFromGround || owner.isUTurning;
               
                float stickX = gamepad.leftStickX;
                bool wantsToMove;
                float xForceNormalized;

                if (blockMove || Mathf.Abs(stickX) < minGamepadInput)
                {
                    wantsToMove = false;
                    xForceNormalized = 0f;
                }
                else
                {
                    wantsToMove = true;
                    // The dead-zone remap is applied to the magnitude and the sign restored
                    // afterwards, so left and right tilts behave alike.
                    xForceNormalized = (stickX > 0f) ? Swing.Math2d.inverseLerp(minGamepadInput, 1f, stickX) : -Swing.Math2d.inverseLerp(minGamepadInput, 1f, -stickX);
                }
                float xForceNormalizedAbs = Mathf.Abs(xForceNormalized);
                
                // The swim animation speed goes from 0.5 at rest to 1 at full input.
                animator.SetFloat(AnimatorParameters.swimSpeedMultiplierHash, Mathf.Lerp(.5f, 1f, xForceNormalizedAbs));
                var targetSpeed = comingFromGround ? (owner.faceDirection * states.idle.runSpeed.max) : (wantsToMove)
                    ? ((xForceNormalized > 0f) ? swimSpeed.lerp(xForceNormalized) : -swimSpeed.lerp(-xForceNormalized))
                    : 0f;
                // The move counts as accelerating when the target is further from zero than the
                // current speed, in the same direction. Speed 3 toward target 5 with factor 0.05
                // becomes 3.1; toward target 0 with factor 0.1 it becomes 2.7.
                var accelerate = (speed > 0.001f && targetSpeed > speed) || (speed < 0.001f && -targetSpeed > -speed);
                var smoothFactor = accelerate ? accelerationSmoothFactor : decelerationSmoothFactor;
                speed += (targetSpeed - speed) * smoothFactor;
                Vector2 localPos, pos;
                var fell = stick.moveAlongEdge(speed * _dt, speed, wantsToMove, out localPos, out pos);
                // A move that leaves the edge while the player is not sticking on water hands over
                // to idle, flagged as coming from water.
                if (fell && !owner.isStickingOnWater)
                {
                    states.idle.comingFromWater = true;
                    states.current = states.idle;
                    return;
                }
                transform2D.position = localPos;
                
                UpdateRotation();
                
                // While movement is blocked, position and rotation still update but facing does
                // not flip.
                if (blockMove) return;
                owner.updateFlip(xForceNormalized);
            }

            private void UpdateRotation()
            {
                var angle = owner.upGravity.toAngleFast();
                var up = transform2D.up.toAngleFast();
                // The angle closes a fraction Time.deltaTime * buoyancyBlendSpeed of its gap to
                // the gravity angle each frame.
                up += (angle - up) * Time.deltaTime * buoyancyBlendSpeed;
                transform2D.up = up.toDirection();
            }

            internal void onStartUTurn()
            {
                animator.Play(AnimatorParameters.uTurnRunHash);
            }

            internal void onEndUTurn()
            {
            }

            public override bool canOpenSeasonSelector()
            {
                // The season selector opens only after seasonChange.minimumGroundTime has passed
                // in water.
                return timeInState > states.seasonChange.minimumGroundTime;
            }

            public override bool canYap()
            {
                return true;
            }
        }
    }
}
