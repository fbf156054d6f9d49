/*
 * Runs the player's airborne and grounded movement as two states that hand control back and forth
 * through the shared states registry. StateFall integrates gravity, a held-jump boost, air control
 * and fog push-back. It then sweeps the stick shape from the previous to the new position and
 * either lands (to idle or swim), slides along walls and ceilings, or switches to grab. It also
 * drives the jump-loop animation time from vertical speed and ground distance. StateIdle keeps the
 * player stuck to an edge and switches to fall when the stick check fails. StateFall reads idle's
 * run and jump settings and sets idle.jumpAnticipated, which idle clears after each update and on
 * exit.
 */
using System;
using UnityEngine;
using InControl;
using FarseerPhysics.Unity;
using Swing.Farseer.Stick;
using Swing;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController
    {
        protected partial class StateFall : State
        {
            /// <summary>
            /// Options chosen by whoever enters the fall state; they are read and modified during
            /// the fall, so they describe the current fall only.
            /// </summary>
            public struct Param
            {
                public bool isJump;
                public bool isLeavingLedge;
                public bool lowCeiling;
                /// <summary>
                /// Time window after entering a non-jump fall in which a jump press still starts a
                /// real jump, once per state visit.
                /// </summary>
                public float lastChanceJumpDuration;
                public bool allowVerticalCameraMove;
                public bool isBounce;
                public PhysicsCurveContext bounceContext;
                /// <summary>
                /// While set, gravity and facing flips are skipped and horizontal speed only
                /// decelerates; a ledge take-off clears it after 60 frames in the state.
                /// </summary>
                public bool takeOffPhase;
                public float bounceAirControlLockDuration;
                public bool useCustomGravityMultiplier;
                public float customGravityMultiplier;
                public bool isJumpPlayAnim;
                public bool avoidGrab;

                /// <summary>
                /// Restores defaults; bounceContext returns to PlayerCurve and
                /// customGravityMultiplier to 1, not 0.
                /// </summary>
                public void reset()
                {
                    isJump = false;
                    isLeavingLedge = false;
                    lowCeiling = false;
                    lastChanceJumpDuration = 0f;
                    allowVerticalCameraMove = false;
                    isBounce = false;
                    bounceContext = PhysicsCurveContext.PlayerCurve;
                    takeOffPhase = false;
                    bounceAirControlLockDuration = 0f;
                    useCustomGravityMultiplier = false;
                    customGravityMultiplier = 1f;
                    isJumpPlayAnim = false;
                    avoidGrab = false;
                }
            }

            public float gravityMultiplier = 1f;

            [Header("Air Control")]
            public float airControlDelay = .2f;
            /// <summary>
            /// Applied as inputFactor * Clamp01(dt * airAcceleration) per step; at dt 0.02 and 10
            /// that adds 0.2 * inputFactor to horizontal speed.
            /// </summary>
            public float airAcceleration = 10f;
            /// <summary>
            /// Fraction of horizontal speed removed per step is Clamp01(dt * airDeceleration); at
            /// dt 0.02 and 10 a speed of 5 drops to 4.
            /// </summary>
            public float airDeceleration = 10f;

            [Header("Jump")]
            public float pressJumpMaxDuration = .5f;
            public float pressJumpAcceleration = 2f;
            public float leaveLedgeImpulse = 3f;

            [Header("Fall")]
            public Vector2 maxVelocityFall = new Vector2(50f, 50f);

            [Header("Grab")]
            public bool allowGrab = true;
            [DependsOn("allowGrab")]
            public float grabRadius = .55f;
            [Tooltip("the min distance the jump should be to perform a full grab anim")]
            [DependsOn("allowGrab")]
            public float bigGrabMinDistance = 10f;
            /// <summary>
            /// When set, grabbing is refused while the velocity has a positive component along
            /// owner.upGravity.
            /// </summary>
            [DependsOn("allowGrab")]
            public bool onlyGrabWhenFalling = true;
            private bool triggerRumble = true;

            [Header("Fog Repeal")]
            public float fogRepealForce = 40f;

            /// <summary>
            /// Edge hit by the current sweep; it is cleared at the start of each collision pass,
            /// and each recursive iteration passes it back into the next cast.
            /// </summary>
            private readonly StickEdge collisionEdge = new StickEdge();
            /// <summary>
            /// Copy of the edge the player was pushed out of in the previous frame; it is kept only
            /// when that frame pushed out. A repeat hit on the same edge skips the single-sided
            /// feet test.
            /// </summary>
            private readonly StickEdge lastCollisionEdge = new StickEdge();

            [Header("Jump Bell Animation")]
            public float maxSpeedUp = 20f;
            /// <summary>
            /// Falling speed mapped from apex to landing preparation: at 40 a fall speed of 20
            /// gives the midpoint.
            /// </summary>
            public float maxSpeedDown = 40f;
            public float animTimeBlendSpeed = 10f;

            [Header("Ground influence on bell")]
            public float groundMaxInfluenceDist = 8f;

            [Header("Landing Preparation phase")]
            public float prepareLandingBlendSpeed = 10f;
            /// <summary>
            /// Landing preparation starts when the ground is closer than |vertical speed| * this
            /// factor; falling at 30 with 0.2 starts it within 6 units.
            /// </summary>
            public float prepareLandingRayFactor = .2f;

            /// <summary>
            /// Distance to the floor found by the last successful downward cast; it keeps its
            /// previous value when the cast misses. On entry it starts at
            /// nextJumpAnticipationMaxDist, so anticipation cannot fire before a real measure.
            /// </summary>
            public float groundDistance { get; private set; }

            [Header("Jump Anticipation Assist")]
            public float nextJumpAnticipationMaxDist = 2f;

            /// <summary>
            /// Results of the physics step; reset makes the next updatePositionAndVelocity reseed
            /// velocity and position from the owner before integrating.
            /// </summary>
            private struct FixedUpdateData
            {
                public bool reset;
                public Vector2 velocity;
                public Vector2 position;
                public float inputFactor;
                public bool hasInput;
            }

            /// <summary>
            /// Per-frame order matters: the late jump, then integration, moving the transform and
            /// flipping, then grab before collisions, and animation last. Each exit path that
            /// changes state returns early.
            /// </summary>
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);

                // Ends the ledge take-off phase after 60 frames spent in this state.
                if (param.isLeavingLedge && param.takeOffPhase && frameInState > 60f)
                {
                    param.takeOffPhase = false;
                }
                // Ballistic bounces place the body on the analytic projectile curve from the entry
                // position and velocity, bypassing integration, air control and grab; only
                // collisions and animation still run.
                if (param.isBounce && param.bounceContext == PhysicsCurveContext.BallisticParametricCurve)
                {
                    transform2D.position = PhysicsUtility.getProjectilePosition(posEnteringState,
                        velocityEnteringState, gravity, timeInState);
                    // Velocity is taken from actualVelocity so collision response and feedback
                    // checks see the motion along the curve.
                    owner.velocity = owner.actualVelocity;
                    detectCollisions(_dt);
                    updateAnim(_dt);
                    return;
                }

                // Late jump: allowed once per visit and only inside the window. Vertical speed is
                // zeroed and the chance consumed even when the ceiling check then refuses the
                // jump.
                if (!param.isJump && !recupJumpDone && timeInState < param.lastChanceJumpDuration)
                {
                    if (gamepad.jump.WasPressed)
                    {
                        owner.velocity.y = 0f;
                        recupJumpDone = true;
                        if (states.idle.isCeilingHighEnoughForJump(states.idle.jumpSpeed))
                        {
                            currentAnimTime = 0f;
                            states.idle.startJump();
                            param.takeOffPhase = true;
                            elapsedTimeSinceJump = 0f;
                        }
                    }
                }
                else if (param.isJump && !landFeedbackPlayed)
                {
                    // Jump feedback keeps being retried until it plays; tryPlayJumpFeedback
                    // refuses while moving down and sets landFeedbackPlayed once it does.
                    tryPlayJumpFeedback(Feedback.bank.fox.jump);
                }

                // Forces the next physics step to reseed from owner.velocity and the transform,
                // picking up changes made by the late jump or by last frame's collision response.
                fixd.reset = true;
                if (!useFixedUpdate)
                {
                    updatePositionAndVelocity(_dt);
                }

                // The transform moves by fixd.velocity here; fixd.position is only the step's own
                // running estimate.
                owner.velocity = fixd.velocity;
                transform2D.position += fixd.velocity * _dt;

                if (!param.takeOffPhase)
                {
                    owner.updateFlip(fixd.hasInput ? fixd.inputFactor : 0f);
                }

                if (transform2D.position.y > highestPosReached)
                {
                    highestPosReached = transform2D.position.y;
                }

                // Grab is tested before collisions; on success the state is already grab, so
                // collisions and animation are skipped.
                if (detectGrab(_dt))
                {
                    return;
                }

                detectCollisions(_dt);

                updateAnim(_dt);
            }

            /// <summary>
            /// One integration step: it seeds from the owner when fixd.reset is set, applies any
            /// bounce input override, gravity, held-jump boost, air control, fog push and the fall
            /// cap, then stores the results in fixd for onStateUpdate.
            /// </summary>
            private void updatePositionAndVelocity(float _dt)
            {
                if (fixd.reset)
                {
                    fixd.reset = false;
                    fixd.velocity = owner.velocity;
                    fixd.position = owner.transform2D.position;
                }

                Vector2 velocity = fixd.velocity;
                float inputFactor = owner.inputFactor;
                // Stick values within ±0.25 count as no input.
                bool hasInput = Mathf.Abs(inputFactor) > .25f;

                // During a bounce, input is forced toward the facing side. Once the lock time has
                // passed and the player pushes the other way, bounceInputOverrideDone is set and
                // the forcing stops.
                if (param.isBounce && !bounceInputOverrideDone)
                {
                    InputDir bounceDir = owner.isFacingRight ? InputDir.Right : InputDir.Left;
                    inputFactor = owner.isFacingRight ? 1f : -1f;
                    hasInput = true;
                    if (owner.inputDir != InputDir.None && bounceDir != owner.inputDir && timeInState >= param.bounceAirControlLockDuration)
                    {
                        bounceInputOverrideDone = true;
                    }
                }

                if (!param.takeOffPhase)
                {
                    velocity += gravity * _dt;
                }

                // Held-jump boost: each step within pressJumpMaxDuration while jump is held
                // (always for bounces) asks checkRoomForJump. A true result sets lowCeiling and
                // ends boosting for this fall.
                if (param.isJump && !param.lowCeiling)
                {
                    elapsedTimeSinceJump += _dt;
                    bool jumpHeld = param.isBounce || gamepad.jump.IsPressed;
                    if (elapsedTimeSinceJump < pressJumpMaxDuration)
                    {
                        if (jumpHeld)
                        {
                            float ceilingDistance;
                            if (owner.checkRoomForJump(velocity.y, out ceilingDistance))
                            {
                                param.lowCeiling = true;
                            }
                            else
                            {
                                velocity.y += _dt * pressJumpAcceleration;
                            }
                        }
                    }
                }

                // Mathf.Sign returns 1 for zero, so no input counts as pointing right; the player
                // is repealed whenever that sign differs from fogRepealDirection.
                bool isRepealedByFog = owner.isOnFog && !(Mathf.Sign(inputFactor) == owner.fogRepealDirection);
                // Horizontal speed decays toward zero without input, during take-off, in fog, or
                // when input points against faceDirection; otherwise it accelerates and resets the
                // air control ramp.
                if (!hasInput || param.takeOffPhase || isRepealedByFog || owner.faceDirection != Mathf.Sign(inputFactor))
                {
                    nonZeroInputElapsedTime = 0f;
                    velocity.x += (0f - velocity.x) * Mathf.Clamp01(_dt * airDeceleration);
                }
                else
                {
                    nonZeroInputElapsedTime += _dt;
                    float acceleration = inputFactor * Mathf.Clamp01(_dt * airAcceleration)
                        * (param.isJump ? Mathf.Clamp01(nonZeroInputElapsedTime / airControlDelay) : 1f);
                    // Air speed never exceeds the idle state's maximum run speed in either
                    // direction.
                    velocity.x = Mathf.Clamp(velocity.x + acceleration, -states.idle.runSpeed.max, states.idle.runSpeed.max);
                }

                if (isRepealedByFog)
                {
                    // Depth into the fog as a fraction of fogSlowDistance, remapped so only the
                    // last 30% pushes. With 10 and 8 units in: 0.8 becomes (0.8-0.7)/0.3 ≈ 0.33,
                    // so at force 40 and dt 0.02 about 0.27 is added per step.
                    float repealFactor = Mathf.Clamp01(owner.fogRepealDirection < 0f
                        ? (fixd.position.x - owner.fogEntranceX) / states.idle.fogSlowDistance
                        : (owner.fogEntranceX - fixd.position.x) / states.idle.fogSlowDistance);
                    repealFactor = Mathf.Clamp01((repealFactor - .7f) / .3f);
                    velocity.x += owner.fogRepealDirection * fogRepealForce * _dt * repealFactor;
                }

                if (velocity.y < -maxVelocityFall.y)
                {
                    velocity.y = -maxVelocityFall.y;
                }

                fixd.velocity = velocity;
                fixd.position += velocity * _dt;
                fixd.inputFactor = inputFactor;
                fixd.hasInput = hasInput;
            }

            /// <summary>
            /// Returns true only after switching to the grab state with the found edge. The state
            /// check skips grabbing when an earlier step this frame has already left fall.
            /// </summary>
            private bool detectGrab(float _dt)
            {
                if (param.avoidGrab)
                {
                    return false;
                }
                if (!allowGrab)
                {
                    return false;
                }
                if (states.current != states.fall)
                {
                    return false;
                }
                if (onlyGrabWhenFalling && owner.upGravity.dot(owner.velocity) > 0f)
                {
                    return false;
                }

                Vector2 position = owner.transform2D.position;
                Vector2 prevPos = owner.prevPos;
                Vector2 velocity = owner.velocity;
                Vector2 forward = owner.forward;
                if (GrabEdgeUtility.grabEdge(position, prevPos, velocity, forward, grabRadius, out grabResult))
                {
                    hasGrabed = true;
                    states.grab.grabEdgeParam = grabResult;
                    states.current = states.grab;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Entry point for one frame's sweep. It keeps the pushed-out edge for the next frame
            /// only if a push-out happened, and records prevPos so the next frame's single-sided
            /// test can compare two start points.
            /// </summary>
            private void detectCollisions(float _dt)
            {
                collisionEdge.clear();
                hasMovedAwayFromCollision = false;
                detectCollisions(_dt, 0);
                if (hasMovedAwayFromCollision)
                {
                    lastCollisionEdge.copyFrom(collisionEdge);
                }
                else
                {
                    lastCollisionEdge.clear();
                }
                prevStartPos = owner.prevPos;
            }

            /// <summary>
            /// Sweeps from prevPos to the current position and resolves the first hit, recursing
            /// after each push-out; iterations 0 to 4 run, so at most five sweeps per frame.
            /// </summary>
            private void detectCollisions(float _dt, int _iterationCount)
            {
                if (_iterationCount >= 5)
                {
                    return;
                }

                Vector2 castStart = owner.prevPos;
                Vector2 castEnd = transform2D.position;
                ShapeCastResult hit = stick.shapeCastEdge(castStart, castEnd, EdgeType.All, true,
                    collisionEdge.fixture, collisionEdge.index, null, null);
                if (!hit.success)
                {
                    return;
                }

                bool walkOnWall = stick.walkOnWall;
                collisionEdge.init(hit.fixture, hit.index);
                if (walkOnWall)
                {
                    // When walking on walls, edges are classified against upGravity and walls
                    // count as floors, so the player can land on them.
                    EdgeType edgeType = StickEdge.getEdgeType(hit.fixture, hit.index, owner.upGravity, collisionEdge.normal);
                    if (edgeType == EdgeType.Wall)
                    {
                        edgeType = EdgeType.Floor;
                    }
                    collisionEdge.type = edgeType;
                }

                switch (collisionEdge.type)
                {
                    case EdgeType.Floor:
                        // Single-sided floors are ignored while moving upward, measured on world y
                        // or along upGravity.
                        if (collisionEdge.gameMaterial.singleSided)
                        {
                            if (!walkOnWall && owner.velocity.y >= 0f)
                            {
                                return;
                            }
                            if (walkOnWall && owner.upGravity.dot(owner.velocity) >= 0f)
                            {
                                return;
                            }
                            if (collisionEdge.fixture != lastCollisionEdge.fixture || collisionEdge.index != lastCollisionEdge.index)
                            {
                                // The feet point lies one radius below the start. If both this
                                // frame's and last frame's feet points give a negative cross
                                // product with the edge direction, the edge is not landed on. Only
                                // the first iteration sweeps again.
                                Vector2 startFeet = castStart - Vector2.up * stick.radius;
                                float startSide = collisionEdge.dir.cross(startFeet - collisionEdge.p0);
                                if (startSide < 0f)
                                {
                                    Vector2 prevStartFeet = prevStartPos - Vector2.up * stick.radius;
                                    float prevStartSide = collisionEdge.dir.cross(prevStartFeet - collisionEdge.p0);
                                    if (prevStartSide < 0f)
                                    {
                                        if (_iterationCount != 0)
                                        {
                                            return;
                                        }
                                        detectCollisions(_dt, _iterationCount + 1);
                                        return;
                                    }
                                }
                            }
                        }

                        // Projection of the hit point on the edge; hits at or before p0 next to a
                        // previous ledge corner, or past the end next to a next ledge corner, push
                        // out and re-sweep instead of landing.
                        float alongEdge = Vector2.Dot(collisionEdge.dir, hit.posAtTOI - collisionEdge.p0);
                        if (alongEdge <= 1e-06f)
                        {
                            if (collisionEdge.prev.isLedgeCorner)
                            {
                                moveAwayFromCollision(_dt, castEnd);
                                detectCollisions(_dt, _iterationCount + 1);
                                return;
                            }
                        }
                        else if (alongEdge > collisionEdge.length - 1e-06f && collisionEdge.next.isLedgeCorner)
                        {
                            moveAwayFromCollision(_dt, castEnd);
                            detectCollisions(_dt, _iterationCount + 1);
                            return;
                        }

                        // Landing sticks to a copy of the edge at the time-of-impact point, then
                        // goes to swim on water (with dive feedback) or to idle with land
                        // feedback.
                        StickEdge landingEdge = new StickEdge(collisionEdge);
                        stick.stick(landingEdge, hit.posAtTOI);
                        stick.updateTransform(false);
                        if (owner.isStickingOnWater)
                        {
                            states.current = states.swim;
                            owner.feedbackPlayer.play(Feedback.bank.fox.dive);
                            return;
                        }
                        tryPlayLandFeedback(Feedback.bank.fox.land);
                        states.current = states.idle;
                        return;
                    case EdgeType.Wall:
                    // Walls and ceilings push the body out and sweep again, so the remaining
                    // motion slides along them.
                    case EdgeType.Ceiling:
                        moveAwayFromCollision(_dt, castEnd);
                        detectCollisions(_dt, _iterationCount + 1);
                        return;
                    default:
                        // Edge types other than floor, wall and ceiling throw.
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Places the body one radius out along the contact normal, then trims velocity. On a
            /// ceiling while rising, it keeps only the magnitude of the forwardGravity component
            /// along forwardGravity. On a wall while moving into or along it, it keeps only the
            /// upGravity component.
            /// </summary>
            private void moveAwayFromCollision(float _dt, Vector2 _castEndPos)
            {
                hasMovedAwayFromCollision = true;
                Vector2 contactPoint, contactNormal;
                collisionEdge.computeContact(_castEndPos, out contactPoint, out contactNormal);
                transform2D.position = contactPoint + contactNormal * stick.radius;

                switch (collisionEdge.type)
                {
                    case EdgeType.Ceiling:
                        if (owner.velocity.dot(owner.upGravity) > 0f)
                        {
                            owner.velocity = Mathf.Abs(owner.forwardGravity.dot(owner.velocity)) * owner.forwardGravity;
                        }
                        break;
                    case EdgeType.Wall:
                        if (contactNormal.dot(owner.velocity) <= 0f)
                        {
                            owner.velocity = owner.upGravity * owner.upGravity.dot(owner.velocity);
                        }
                        break;
                }
            }

            /// <summary>
            /// Prepares the jump-loop animation for a new fall: frame indices become normalized
            /// times (e.g. frame 12 of 48 gives 0.25). Jumps keep the animator's current time, with
            /// an optional crossfade; plain falls start at the bell apex with a 0.25 s crossfade.
            /// </summary>
            private void enterAnim()
            {
                parameters.onGround = false;
                recupJumpDone = false;
                groundDistance = nextJumpAnticipationMaxDist;

                jumpAnimLeaveGroundTime = jumpAnimLeaveGroundFrame / (float)jumpAnimFrameCount;
                jumpAnimStartBellTime = jumpAnimStartBellFrame / (float)jumpAnimFrameCount;
                jumpAnimBellApexTime = jumpAnimBellApexFrame / (float)jumpAnimFrameCount;
                jumpAnimPrepareLandingTime = jumpAnimPrepareLandingFrame / (float)jumpAnimFrameCount;
                jumpAnimLandingTime = jumpAnimLandingFrame / (float)jumpAnimFrameCount;

                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                if (param.isJump)
                {
                    groundProximity = 0f;
                    targetGroundProximity = 0f;
                    setJumpBlendFactor();
                    currentAnimTime = stateInfo.normalizedTime;
                    if (param.isJumpPlayAnim)
                    {
                        animator.CrossFadeInFixedTime(AnimatorParameters.jumpLoopHash, .15f);
                    }
                }
                else
                {
                    groundProximity = 0f;
                    targetGroundProximity = 1f;
                    setJumpBlendFactor();
                    currentAnimTime = jumpAnimBellApexTime;
                    animator.CrossFadeInFixedTime(AnimatorParameters.jumpLoopHash, .25f, 0, currentAnimTime);
                }
            }

            /// <summary>
            /// Blend grows with the xSpeedInfluence curve of normalized horizontal speed, scaled by
            /// groundProximity.
            /// </summary>
            private void setJumpBlendFactor()
            {
                parameters.jumpBlendFactor = xSpeedInfluence.Evaluate(parameters.normalized2DSpeed.x) * groundProximity;
            }

            /// <summary>
            /// Drives the jump-loop time by hand. A 100-unit floor cast gives groundDistance and
            /// proximity, vertical speed gives a target time, and currentAnimTime eases toward it
            /// and is played each frame. Rising during a plain fall leaves the time untouched.
            /// </summary>
            private void updateAnim(float _dt)
            {
                float verticalSpeed = owner.actualVelocity.y;
                bool isPreparingLanding = false;
                Vector2 position = transform2D.position;
                Vector2 rayOffset = Vector2.down * 100f;
                ShapeCastResult groundHit = stick.shapeCastEdge(position, position + rayOffset, EdgeType.Floor, true, null, -1, null, null);
                if (groundHit.success)
                {
                    Vector2 contactPoint, contactNormal;
                    StickEdge.computeContact(groundHit, out contactPoint, out contactNormal);
                    groundDistance = Vector2.Distance(position, contactPoint);
                    isPreparingLanding = groundDistance < Mathf.Abs(verticalSpeed) * prepareLandingRayFactor;
                    targetGroundProximity = Mathf.Clamp01(Vector2.Distance(position, contactPoint) / groundMaxInfluenceDist);
                }
                else
                {
                    targetGroundProximity = 1f;
                }

                // Eases proximity toward its target by dt * animTimeBlendSpeed each frame.
                groundProximity += (targetGroundProximity - groundProximity) * _dt * animTimeBlendSpeed;
                setJumpBlendFactor();

                if (verticalSpeed >= 0f)
                {
                    if (!param.isJump)
                    {
                        return;
                    }
                    // Rising: full speed maps to the bell start and zero speed to the apex.
                    targetTime = Mathf.Lerp(jumpAnimStartBellTime, jumpAnimBellApexTime, Mathf.Max(1f - verticalSpeed / maxSpeedUp, 0f));
                }
                else
                {
                    if (gamepad.jump.WasPressed && groundDistance < nextJumpAnticipationMaxDist)
                    {
                        states.idle.jumpAnticipated = true;
                    }
                    if (isPreparingLanding)
                    {
                        // Close to the ground, the target itself eases toward the landing time
                        // instead of following speed.
                        targetTime += (jumpAnimLandingTime - targetTime) * _dt * prepareLandingBlendSpeed;
                    }
                    else
                    {
                        targetTime = Mathf.Lerp(jumpAnimBellApexTime, jumpAnimPrepareLandingTime, Mathf.Clamp01(-verticalSpeed / maxSpeedDown));
                    }
                }

                // While turning, outside the jump loop, or before the bell starts, time is not
                // driven; syncCurrentTime makes the next driven frame start from the animator's
                // own time, avoiding a jump in the pose.
                if (owner.isUTurning)
                {
                    syncCurrentTime = true;
                    return;
                }

                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                if (!stateInfo.isName(AnimatorParameters.jumpLoopHash))
                {
                    syncCurrentTime = true;
                    return;
                }
                if (stateInfo.normalizedTime < jumpAnimStartBellTime)
                {
                    syncCurrentTime = true;
                    return;
                }

                if (syncCurrentTime)
                {
                    currentAnimTime = stateInfo.normalizedTime;
                    syncCurrentTime = false;
                }
                else
                {
                    currentAnimTime += (targetTime - currentAnimTime) * _dt * animTimeBlendSpeed;
                }
                playAnimAtCurrentTime();
            }

            /// <summary>
            /// On leaving fall, any U-turn ends and time moves to landing preparation. Unless a
            /// grab happened, onGround follows the stick, and when stuck the pose is replayed at
            /// currentAnimTime so landing starts from it.
            /// </summary>
            private void exitAnim()
            {
                syncCurrentTime = false;
                parameters.isJumping = false;
                if (owner.isUTurning)
                {
                    owner.endUTurn(true);
                    currentAnimTime = jumpAnimPrepareLandingTime;
                }
                if (hasGrabed)
                {
                    return;
                }
                parameters.onGround = owner.stick.isSticked;
                if (owner.stick.isSticked)
                {
                    playAnimAtCurrentTime();
                }
            }

            private void playAnimAtCurrentTime()
            {
                animator.Play(AnimatorParameters.jumpLoopHash, 0, currentAnimTime);
            }

            /// <summary>
            /// Skipped while velocity points along upGravity, so passing upward through geometry
            /// makes no landing sound.
            /// </summary>
            private void tryPlayLandFeedback(FeedbackController _feedback)
            {
                if (owner.velocity.dot(owner.upGravity) > 0f)
                {
                    return;
                }
                owner.feedbackPlayer.play(_feedback);
            }

            /// <summary>
            /// Skipped while moving down; landFeedbackPlayed stops onStateUpdate from calling
            /// again.
            /// </summary>
            private void tryPlayJumpFeedback(FeedbackController _feedback)
            {
                if (owner.velocity.dot(owner.upGravity) < 0f)
                {
                    return;
                }
                owner.feedbackPlayer.play(_feedback);
                landFeedbackPlayed = true;
            }

            /// <summary>
            /// The season selector and yap are both allowed while airborne.
            /// </summary>
            public override bool canOpenSeasonSelector()
            {
                return true;
            }

            public override bool canYap()
            {
                return true;
            }
        }

        [Serializable]
        protected partial class StateIdle : State
        {
            /// <summary>
            /// The season selector and yap are both allowed while grounded.
            /// </summary>
            public override bool canOpenSeasonSelector()
            {
                return true;
            }

            public override bool canYap()
            {
                return true;
            }

            public bool useIdleSpeedForAnimation = false;

            [SerializeField]
            private float m_speedPercRestoreAfterFastUTurn_ice = 0.3f;
            /// <summary>
            /// Signed speed along the current edge direction.
            /// </summary>
            public float speed { get; private set; }

            [Range(0f, 1f)]
            public float jumpSlopeInfluence;

            [Tooltip("Current velocity is transfered when jumping; set to false to ignore the Y component.")]
            public bool jumpTransferVelocityY;

            public bool fallOffLedgePlayJumpAnim = false;

            private GameMaterial gameMaterial;
            /// <summary>
            /// While set, the stick check accepts any edge type and movement, jumping and sitting
            /// are skipped with speed held at 0; cleared on exit.
            /// </summary>
            internal bool stuckOnPlatform;
            /// <summary>
            /// While stuck, lets the player re-stick to a floor swept between prevPos and the
            /// current position.
            /// </summary>
            internal bool allowEdgeTransitionDuringStuckOnPlatform;
            private float idleTime;
            [NonSerialized]
            public bool comingFromWater;
            [NonSerialized]
            public bool comingFromGrab;
            private bool jumpRequested;
            private bool swimJump;
            private float jumpPressedTime;
            private Vector2 edgeDir;
            [NonSerialized]
            public float elapsedTimeForStopAnim;
            [NonSerialized]
            public bool isDrifting;
            private float elapsedTimeForSeasonChange;
            public AnimationCurve fogSlowCurve;
            private float uTurnRestoreSpeed;

            /// <summary>
            /// Each of these properties returns the _ice value while owner.isStickingOnIce and the
            /// normal value otherwise.
            /// </summary>
            private float accelerationSmoothFactor
            {
                get
                {
                    if (!owner.isStickingOnIce)
                    {
                        return m_accelerationSmoothFactor;
                    }
                    return m_accelerationSmoothFactor_ice;
                }
            }

            /// <summary>
            /// Priority is fast U-turn first, then drifting (with its ice variant), then plain
            /// deceleration.
            /// </summary>
            private float decelerationSmoothFactor
            {
                get
                {
                    if (owner.isUTurning && owner.uTurnType == UTurnType.HighSpeed)
                    {
                        return m_decelerationSmoothFactorWhileFastUTurn;
                    }
                    if (isDrifting)
                    {
                        if (!owner.isStickingOnIce)
                        {
                            return m_decelerationSmoothFactorWhileDrifting;
                        }
                        return m_decelerationSmoothFactorWhileDrifting_ice;
                    }
                    if (!owner.isStickingOnIce)
                    {
                        return m_decelerationSmoothFactor;
                    }
                    return m_decelerationSmoothFactor_ice;
                }
            }

            private float runDelayToAllowDrift
            {
                get
                {
                    if (!owner.isStickingOnIce)
                    {
                        return m_runDelayToAllowDrift;
                    }
                    return m_runDelayToAllowDrift_ice;
                }
            }

            private float minSpeedFactorForDrift
            {
                get
                {
                    if (!owner.isStickingOnIce)
                    {
                        return m_minSpeedFactorForDrift;
                    }
                    return m_minSpeedFactorForDrift_ice;
                }
            }

            private float speedPercRestoreAfterFastUTurn
            {
                get
                {
                    if (!owner.isStickingOnIce)
                    {
                        return m_speedPercRestoreAfterFastUTurn;
                    }
                    return m_speedPercRestoreAfterFastUTurn_ice;
                }
            }

            /// <summary>
            /// One-shot flag consumed by the next onStateEnter, which then zeroes speed instead of
            /// deriving it from the landing velocity.
            /// </summary>
            public bool resetSpeedParam { get; set; }

            /// <summary>
            /// Rebuilds ground speed from the arrival velocity unless resetSpeedParam asks for
            /// zero, then refreshes jump info and clears pending jump flags.
            /// </summary>
            public override void onStateEnter()
            {
                base.onStateEnter();
                parameters.onGround = owner.stick.isSticked;
                idleTime = 0f;
                elapsedTimeForSeasonChange = 0f;

                if (resetSpeedParam)
                {
                    resetSpeedParam = false;
                    speed = 0f;
                }
                else
                {
                    edgeDir = stick.stickEdge.dir;
                    Vector2 velocityDir = owner.actualVelocity.normalized;
                    float downFactor = velocityDir.dot(-owner.upGravity);
                    float edgeSpeed = Mathf.Clamp(edgeDir.dot(owner.actualVelocity), -runSpeed.max, runSpeed.max);
                    float speedSign = Mathf.Sign(speed);
                    // Near-vertical arrival (over 0.95 of velocity straight down) without
                    // horizontal stick input remaps the stored speed with
                    // Math2d.homotheticTransform instead of using the edge speed.
                    if (downFactor > .95f && !gamepad.hasLeftStickXInput)
                    {
                        speed = Math2d.homotheticTransform(0f, runSpeed.max, 0f, 1f, speed);
                    }
                    else
                    {
                        speed = MathfExt.maxAbs(edgeSpeed, speed) * speedSign;
                    }
                    // When the chosen speed and the edge speed point opposite ways, the sign is
                    // flipped to follow the edge direction.
                    if (speedSign * Mathf.Sign(edgeSpeed) < 0f)
                    {
                        speed *= -1f;
                    }
                }

                owner.buildJumpInfoCache();
                elapsedTimeForStopAnim = 0f;
                jumpRequested = false;
                swimJump = false;
            }

            /// <summary>
            /// Clears per-visit flags, including jumpAnticipated set by the fall state, so none
            /// carry into the next visit.
            /// </summary>
            public override void onStateExit()
            {
                base.onStateExit();
                stuckOnPlatform = false;
                allowEdgeTransitionDuringStuckOnPlatform = false;
                comingFromWater = false;
                comingFromGrab = false;
                jumpAnticipated = false;
            }

            /// <summary>
            /// Factors return to 1 each call and only wet mud overrides them; a missing material
            /// keeps 1.
            /// </summary>
            private void updateGameMaterial()
            {
                gameMaterial = owner.gameMaterialSolver.solveGameMaterial();
                runSpeedFactor = 1f;
                jumpSpeedFactor = 1f;
                if (gameMaterial && gameMaterial.isWetMud)
                {
                    runSpeedFactor = runSpeedFactorMud;
                    jumpSpeedFactor = jumpSpeedFactorMud;
                }
            }

            /// <summary>
            /// Returns the visual's local offset to zero. After water it eases y until
            /// fromToGroundDelay passes. After a grab it moves linearly from visualOffsetTarget
            /// over offsetReachDuration, so at half the duration half the offset remains. Otherwise
            /// it moves at a constant rate.
            /// </summary>
            private void updateVisualTransitions()
            {
                if (comingFromWater)
                {
                    Vector3 visualPosition = owner.visual.transform.localPosition;
                    if (timeInState > states.swim.fromToGroundDelay)
                    {
                        visualPosition.y = 0f;
                        comingFromWater = false;
                    }
                    else
                    {
                        float blend = 1f - timeInState / states.swim.fromToGroundDelay;
                        visualPosition.y = Mathf.Lerp(visualPosition.y, 0f, blend);
                    }
                    owner.visual.transform.localPosition = visualPosition;
                    return;
                }

                if (comingFromGrab)
                {
                    if (timeInState > states.grab.offsetReachDuration)
                    {
                        owner.visual.localPosition = new Vector3(0f, 0f, owner.visual.localPosition.z);
                        comingFromGrab = false;
                        return;
                    }
                    float grabBlend = Mathf.Clamp01(timeInState / states.grab.offsetReachDuration);
                    owner.visual.localPosition = new Vector3(
                        Mathf.Lerp(states.grab.visualOffsetTarget.x, 0f, grabBlend),
                        Mathf.Lerp(states.grab.visualOffsetTarget.y, 0f, grabBlend),
                        owner.visual.localPosition.z);
                    return;
                }

                Vector2 localPosition = owner.visual.localPosition2d();
                if (!localPosition.approx(Vector2.zero, 1e-06f))
                {
                    localPosition = Math2d.interpolateConstantTo(localPosition, Vector2.zero, Time.deltaTime, 1f);
                    owner.visual.localPosition2d(localPosition);
                }
            }

            /// <summary>
            /// Sitting is refused only on wet mud; no material allows it.
            /// </summary>
            private bool canSit
            {
                get { return !gameMaterial || !gameMaterial.isWetMud; }
            }

            /// <summary>
            /// Set by the fall state when jump is pressed near the ground; readable during idle
            /// updates and cleared at the end of each one and on exit.
            /// </summary>
            public bool jumpAnticipated { get; set; }

            /// <summary>
            /// A failed stick check hands over to fall with a velocity computed from the actual
            /// motion. Otherwise movement, drift, the sit timer and the jump check run, and yapping
            /// resets the idle timer. Drift and the sit timer are skipped while a jump is pending.
            /// </summary>
            public override void onStateUpdate(float _dt)
            {
                base.onStateUpdate(_dt);
                owner.updateOffset(0f, 5f);

                EdgeType? edgeFilter;
                if (stuckOnPlatform)
                {
                    edgeFilter = null;
                }
                else
                {
                    edgeFilter = EdgeType.Floor;
                }

                if (!stick.checkStick(edgeFilter))
                {
                    owner.velocity = owner.computeActualVelocity(_dt);
                    states.current = states.fall;
                    return;
                }

                updateGameMaterial();
                updateVisualTransitions();
                edgeDir = stick.stickEdge.dir;

                if (!stuckOnPlatform)
                {
                    elapsedTimeForSeasonChange += _dt;
                    updateMove(_dt);
                    if (!jumpRequested)
                    {
                        checkDrifting();
                        if (gamepad.yap)
                        {
                            idleTime = 0f;
                        }
                        idleTime += _dt;
                        if (idleTime > states.sit.timeBeforeSitting && canSit)
                        {
                            states.current = states.sit;
                        }
                    }
                    // Jumping is checked only with enough headroom for jumpSpeed and not while the
                    // visual is still rising from water.
                    if (isCeilingHighEnoughForJump(jumpSpeed) && !comingFromWater)
                    {
                        checkJump(_dt);
                    }
                }
                else
                {
                    // Stuck on a platform: the season timer stays at zero and the transform
                    // follows the stick with no flip and no speed.
                    elapsedTimeForSeasonChange = 0f;
                    if (allowEdgeTransitionDuringStuckOnPlatform)
                    {
                        ShapeCastResult floorHit = stick.shapeCastEdge(owner.prevPos, owner.transform2D.position, EdgeType.Floor, true, null, -1, null, null);
                        if (floorHit.success)
                        {
                            stick.unstick();
                            stick.stick(floorHit);
                        }
                    }
                    stick.updateTransform(true);
                    owner.updateFlip(0f);
                    speed = 0f;
                }

                jumpAnticipated = false;
            }

            /// <summary>
            /// Starts the run-stop drift animation when speed drops after a long enough run with
            /// the stick released, and returns to the move animation if input comes back mid-drift.
            /// </summary>
            private void checkDrifting()
            {
                if (owner.isUTurning)
                {
                    elapsedTimeForStopAnim = 0f;
                    return;
                }

                // While running fast, the run timer grows and the other checks are skipped.
                if (parameters.normalized2DSpeed.x > states.idle.minSpeedFactorForDrift)
                {
                    elapsedTimeForStopAnim += Time.deltaTime;
                    return;
                }

                if (Mathf.Abs(owner.inputFactor) < .1f)
                {
                    if (elapsedTimeForStopAnim > runDelayToAllowDrift && !isDrifting)
                    {
                        animator.CrossFadeInFixedTime(AnimatorParameters.runStopHash, .2f);
                        isDrifting = true;
                    }
                }
                else if (isDrifting)
                {
                    animator.CrossFadeInFixedTime(AnimatorParameters.moveHash, .2f);
                    isDrifting = false;
                }
                // The timer is zeroed on every slower frame, so drift can only trigger on the
                // first frame speed falls below the threshold.
                elapsedTimeForStopAnim = 0f;
            }
        }
    }
}
