/*
 * Drives the player's jump-height estimates, facing and u-turn handling, visual slope tilt and
 * animator parameters, and turns incoming gameplay and animator events into state-machine
 * switches. Jump queries rely on a table of impulse-to-peak-height pairs that is simulated once
 * and then searched. Facing changes are split between input (updateFlip), per-frame scale syncing
 * in LateUpdate, and animator callbacks that end the u-turn. Most event handlers store their
 * payload on the target state before assigning states.current, so the data is in place when that
 * state runs. The nested State base class gives every state access to the owner's shared objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FarseerPhysics;
using FarseerPhysics.Unity;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using InControl;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Steamworks;
using Swing;
using Swing.Farseer;

namespace ZaltaTia.Seasons
{
	public abstract partial class PlayerController
		: BaseMonoBehaviour<PlayerController>
		, IPlayerController
		, IEventListener<BounceQuery>
		, IEventListener<BounceEvent>
		, IEventListener<StuckOnPlatformEvent>
		, IEventListener<TravelRibbonEvent>
		, IEventListener<TwistReleaseSequenceEvent>
		, IEventListener<TeleportEvent>
		, IEventListener<RitualSteleEvent>
		, IEventListener<WindStim>
		, IEventListener<ClimbRibbonEvent>
		, IEventListener<GrantPowerEvent>
		, IEventListener<GardianGrantSeasonSequenceEvent>
		, IEventListener<GiveControlBackEvent>
		, IEventListener<StickingShapeEvent>
		, IEventListener<WindStoneTravelEvent>
		, IEventListener<AnchorEvent>
		, IEventListener<VortexGrabEvent>
		, IEventListener<EelExpulseEvent>
		, IEventListener<MeteorTravelEvent>
		, IEventListener<FogStim>
		, IEventListener<PuddleGrabRequest>
		, IEventListener<PuddleGrabEvent>
		, IAnimatorListener<PlayerAnimatorStateProxy>
    {
		#region static

		/// <summary>
		/// Default for worldGravityUpOriented below, which starts unrotated.
		/// </summary>
		public static readonly Vector2 worldGravityUp = Vector2.up;

		#endregion
		
		#region Publics

		[Header("Input"), Tooltip("Ignore gamepad input if under this limit")]
		public float minGamepadInput = 0.1f;
		public float maxGamepadInput = 0.95f;

		public bool startFacingRight = true;
		public Transform2D transform2D = new Transform2D();
		/// <summary>
		/// The isSticked test short-circuits, so stickEdge is only read while actually stuck to an
		/// edge.
		/// </summary>
		protected bool isStickingOnWater
		{
			get { return stick.isSticked && stick.stickEdge.gameMaterial.isWater; }
		}
		
		protected bool isStickingOnIce
		{
			get { return stick.isSticked && stick.stickEdge.gameMaterial.isIce; }
		}

		Vector2 worldGravityOriented = PhysicsUtility.worldGravity;
		Vector2 worldGravityUpOriented = worldGravityUp;
		float gravityMultiplier = 1f;

		/// <summary>
		/// The same instance is handed to every state through State.gamepad.
		/// </summary>
		readonly Gamepad gamepad = new Gamepad();

		#region INTERFACE

		/// <summary>
		/// Explicit implementations expose these members only through IPlayerController.
		/// </summary>
		bool IPlayerController.isFacingRight => isFacingRight;
		Vector2 IPlayerController.actualVelocity => fixtureRelativeActualVelocity;
		StickOnShape IPlayerController.stick => stick;

		#endregion
		
		#endregion

		#region Fields

		[Header("Jump Shape Cast"), Tooltip("Radius of the shape cast used to check if a lower jump is required due to ceiling" )]
		public float jumpShapeRadius = 2f;

		[NonSerialized]	public bool isFacingRight = true;

		[NonSerialized]
		public bool canMoveOnUturn = true;

		public float ribbonFadeDuration = 0.2f;

		[Header("Slope Rotation")]
		public float slopeSmoothSpeed = 12f;
		public float landingAnticipationRaycastLength = 1f;

		#endregion

		#region Interface

		/// <summary>
		/// Looks up the peak height of a jump of this impulse in the cache, then shape-casts along
		/// upGravity from jumpShapeRadius above the player up to that peak, searching for ceiling
		/// edges. The result is true only when a ceiling is hit below the peak, with _height set to
		/// the distance from the player to the hit position. For example, a peak of 4 and a hit 2.5
		/// away gives true and 2.5. A miss gives false and 0. An impulse outside the cache gives a
		/// peak of 0, and then the result is always false.
		/// </summary>
		public bool checkRoomForJump(float jumpImpulse, out float _height)
		{
			float maxHeight = getHighFromJumpImpulse(jumpImpulse);
			Vector2 start = transform2D.position + upGravity * jumpShapeRadius;
			Vector2 end = transform2D.position + upGravity * maxHeight;
			ShapeCastResult result = stick.shapeCastEdge(start, end, EdgeType.Ceiling, false, _customRadius:jumpShapeRadius);
			if (!result.success)
			{
				_height = 0f;
				return false;
			}

			_height = Vector2.Distance(result.posAtTOI, transform2D.position);
			return _height < maxHeight && maxHeight > 0f;
		}

		/// <summary>
		/// Runs its body only once, as long as the cache is non-empty. It holds 80 impulses spaced
		/// 0.25 apart (0, 0.25, ... 19.75), each paired with its simulated peak height.
		/// </summary>
		void buildJumpInfoCache()
		{
			if (!jumpInfoCache.isNullOrEmpty())
				return;
			
			jumpInfoCache = new JumpInfo[80];
			const float STEP = 0.25f;
			float impulse = 0f;

			for (int i = 0; i < jumpInfoCache.Length; i++)
			{
				float high = evaluateJumpHighBruteForce(new Vector2(0f, impulse));
				jumpInfoCache[i] = new JumpInfo{high = high, impulse = impulse};
				impulse += STEP;
			}
		}

		/// <summary>
		/// Integrates a jump step by step at 60 Hz under world gravity scaled by the fall state's
		/// multiplier. The position is advanced before the velocity. The loop stops on the first
		/// step whose height falls below the highest point reached, and that highest point is
		/// returned. With a downward gravity and zero velocity, the first step stays at 0 and the
		/// second drops below it, so the result is 0.
		/// </summary>
		float evaluateJumpHighBruteForce(Vector2 _velocity)
		{
			const float DT = 1f/60f;
			Vector2 gravity = PhysicsUtility.worldGravity * states.fall.gravityMultiplier;
			Vector2 vel = _velocity;
			Vector2 accPos = Vector2.zero;
			float height = 0f;
			while (accPos.y >= height) //evaluating integral
			{
				accPos += vel * DT;
				vel += gravity * DT;
				if (height < accPos.y)
					height = accPos.y;
			}
			
			return height;
		}

		/// <summary>
		/// Linear search over adjacent cache entries. It returns the lower entry's impulse without
		/// interpolating, so the answer is rounded down to a 0.25 step. A height outside the cached
		/// range returns 0.
		/// </summary>
		float getJumpImpulseFromHigh(float _high)
		{
			for (int i = 0; i < jumpInfoCache.Length-1; i++)
			{
				JumpInfo curr = jumpInfoCache[i];
				JumpInfo next = jumpInfoCache[i+1];

				if (_high >= curr.high && _high <= next.high)
					return curr.impulse;
			}

			return 0f;
		}

		/// <summary>
		/// Same search keyed on impulse. For example, 1.1 lies between 1.0 and 1.25, so it returns
		/// the height cached for 1.0. Impulses above 19.75 or below 0 return 0.
		/// </summary>
		float getHighFromJumpImpulse(float _impulse)
		{
			for (int i = 0; i < jumpInfoCache.Length-1; i++)
			{
				JumpInfo curr = jumpInfoCache[i];
				JumpInfo next = jumpInfoCache[i+1];

				if (_impulse >= curr.impulse && _impulse <= next.impulse)
					return curr.high;
			}

			return 0f;
		}

		/// <summary>
		/// Only the idle and sit states count as grounded. Slide, swim and the other states do not.
		/// </summary>
		public bool isGrounded
		{
			get { return states.current == states.idle || states.current == states.sit; }
		}

		public bool isClimbing
		{
			get { return states.current == states.grab; }
		}

		public bool isSwimming
		{
			get { return states.current == states.swim; }
		}

		/// <summary>
		/// True while the visual scale (faceDirection) already points the other way from
		/// isFacingRight, which is the case during a u-turn once updateFlipScale has flipped the
		/// visual.
		/// </summary>
		public bool hasUturned
		{
			get { return (isFacingRight && faceDirection == -1f) || (!isFacingRight && faceDirection == 1f); }
		}

		public void turnLeftCommand()
		{
			updateFlip(-1f);
		}

		public void turnRightCommand()
		{
			updateFlip(1f);
		}

		/// <summary>
		/// Inputs within ±0.001 leave the facing unchanged, and input is ignored entirely while a
		/// u-turn is running. A change of side does not take effect at once: startUTurn restores
		/// the old flag, and the new side is applied in endUTurn.
		/// </summary>
		void updateFlip(float _inputFactor)
		{
			if (isUTurning)
				return;

			bool hasBeenFacingRight = isFacingRight;
			if (_inputFactor > 0.001f)
				isFacingRight = true;
			else if (_inputFactor < -0.001f)
				isFacingRight = false;

			if (hasBeenFacingRight != isFacingRight)
				startUTurn();
		}

		void onUTurnExit()
		{
			endUTurn(false);
		}

		public bool cantUturnOnUturn { get; set; }

		/// <summary>
		/// Toggles the flag back, so isFacingRight keeps the old side for the whole turn. Only the
		/// idle, fall, infiniteFall and swim states receive the start notification.
		/// </summary>
		void startUTurn()
		{
			isFacingRight = !isFacingRight;
			isUTurning = true;
			canMoveOnUturn = false;
			ignoreEndUturn = false;
			cantUturnOnUturn = false;

			if (states.current == states.idle)
				states.idle.onStartUTurn();
			else if (states.current == states.fall)
				states.fall.onStartUTurn();
			else if (states.current == states.infiniteFall)
				states.infiniteFall.onStartUTurn();
			else if (states.current == states.swim)
				states.swim.onStartUTurn();
		}

		/// <summary>
		/// A non-forced call, such as the animator's UTurn exit, is swallowed once while
		/// ignoreEndUturn is set, and the flag is cleared. Movement is re-enabled even when no
		/// u-turn is active. At the real end, the facing is flipped to the side the turn was
		/// heading for.
		/// </summary>
		void endUTurn(bool _force = true)
		{
			if (!_force && ignoreEndUturn)
			{
				ignoreEndUturn = false;
				return;
			}

			canMoveOnUturn = true;

			if (!isUTurning)
				return;

			isUTurning = false;
			forceFacingRight(!isFacingRight);

			if (onEndUTurn != null)
				onEndUTurn();
		}

		/// <summary>
		/// Slope rotation runs every frame. Facing scale is not updated while in the grab state.
		/// </summary>
		protected override void LateUpdate()
		{
			base.dummy_LateUpdate();
			
            float dt = Time.deltaTime;
			updateSlopeRotation(dt);

			if(states.current == states.grab)
				return;

			updateFlipScale(dt);
		}

		public float faceDirection { get; private set; }

		/// <summary>
		/// During a u-turn, once the animator transform's x scale drops below 1, that scale is
		/// reset to 1 and the visual is mirrored toward the target side. Outside a u-turn, the
		/// visual scale is re-synced with isFacingRight every frame.
		/// </summary>
		void updateFlipScale(float _dt)
		{
			if (isUTurning)
			{
				if (animatorTransform.localScale.x < 1f)
				{
					animatorTransform.localScale = new Vector3(1f, 1f, 1f);
					faceDirection = !isFacingRight ? 1 : -1;
					visual.localScaleX(faceDirection);
				}

				return;
			}

			forceFacingRight(isFacingRight);
		}

		void forceFacingRight(bool _isFacingRight)
		{
			isFacingRight = _isFacingRight;
			var xScale = isFacingRight ? 1 : -1;
			visual.localScaleX(xScale);
			faceDirection = xScale;
		}

		/// <summary>
		/// Picks a target tilt and eases the visual toward it. When stuck, the target is the body's
		/// up. When airborne and moving down, a shape cast straight down in world space looks for a
		/// floor within landingAnticipationRaycastLength. A hit farther than the stick radius
		/// blends from the floor normal toward gravity-up by toi. For example, with length 1 and
		/// toi 0.25, the target is a quarter of the way from the normal to gravity-up. Otherwise
		/// the target is gravity-up.
		/// </summary>
		void updateSlopeRotation(float _dt)
		{
			if(states.current == states.slide)
				return;

			Angle targetAngle;
			var gravityAngle = upGravity.toAngleFast();
			if (stick.isSticked)
				targetAngle = transform2D.up.toAngleFast();
			else if (landingAnticipationRaycastLength > 0f && velocity.y < 0f)
			{
				var pos = transform2D.position;
				var dir = Vector2.down;
				var anticipation = stick.shapeCastEdge(
					pos, 
					pos + dir * landingAnticipationRaycastLength,
					 EdgeType.Floor
				);
				if (anticipation.success && anticipation.toi * landingAnticipationRaycastLength > stick.radius)
				{
					Vector2 pt;
					Vector2 normal;

					StickEdge.computeContact(anticipation, out pt, out normal);
					targetAngle = Angle.lerp(normal.toAngleFast(), gravityAngle, anticipation.toi);
				}
				else
				{
					targetAngle = gravityAngle;
				}
			}
			else
			{
				targetAngle = gravityAngle;
			}

			var angle = visual.up.toAngleFast();
			// Moves a fraction slopeSmoothSpeed * dt of the remaining angle each frame. At 12 and
			// 60 fps that is 0.2 per frame.
			angle += (targetAngle - angle) * slopeSmoothSpeed * _dt;
			visual.up = angle.toDirection();
		}

		void initAnimator()
		{
			parameters.animator = animator;
			parameters.owner = this;
			animatorTransform = animator.transform;
		}

		/// <summary>
		/// In idle with useIdleSpeedForAnimation, the smaller of the idle speed and the measured
		/// speed drives the move parameters. The vertical part of normalized2DSpeed is |vy| /
		/// jumpSpeed clamped to 0..1, so a vy of -6 with a jumpSpeed of 12 gives 0.5.
		/// </summary>
		void updateAnimator(float _dt)
		{
			if (states.current == states.idle && states.idle.useIdleSpeedForAnimation)
			{
				float finalSpeed = Mathf.Min(Mathf.Abs(states.idle.speed), actualSpeed);
				parameters.actualSpeed = finalSpeed;
				parameters.updateMoveParameters(finalSpeed);
			}
			else
			{
				parameters.actualSpeed = actualSpeed;
				parameters.updateMoveParameters(actualSpeed);
			}

			animator.SetFloat(AnimatorParameters.inputFactorHash, Mathf.Abs(inputFactor));
			parameters.normalized2DSpeed = new Vector2(
				states.idle.runSpeed.homotheticTransform01(Mathf.Abs(fixtureRelativeActualVelocity.x)), 
				Mathf.Clamp01(Mathf.Abs(fixtureRelativeActualVelocity.y) / states.idle.jumpSpeed));
		}

		protected override void OnAnimatorMove()
		{
			base.dummy_OnAnimatorMove();
		}

		/// <summary>
		/// Only entering the Climb animator state is forwarded, to the grab state.
		/// </summary>
		void IAnimatorListener<PlayerAnimatorStateProxy>.onAnimatorStateEnter(PlayerAnimatorStateProxy _proxy, AnimatorStateInfo _stateInfo, int _layerIndex)
		{
			var state = _proxy.state;
			if (state != PlayerController.AnimatorState.Climb)
				return;

			states.grab.onClimbEnter();
		}

		/// <summary>
		/// Leaving UTurn ends the u-turn through the non-forced path. Leaving Afraid clears its
		/// trigger so a pending one cannot replay it. Any state not listed here throws.
		/// </summary>
		void IAnimatorListener<PlayerAnimatorStateProxy>.onAnimatorStateExit(PlayerAnimatorStateProxy _proxy, AnimatorStateInfo _stateInfo, int _layerIndex)
		{
			var state = _proxy.state;
			switch (state)
			{
				case PlayerController.AnimatorState.UTurn:
					onUTurnExit();
					break;
				case PlayerController.AnimatorState.Idle:
					break;
				case PlayerController.AnimatorState.Walk:
					break;
				case PlayerController.AnimatorState.Run:
					break;
				case PlayerController.AnimatorState.Climb:
					break;
				case PlayerController.AnimatorState.Afraid:
					animator.ResetTrigger(AnimatorParameters.afraidHash);
					break;
				case PlayerController.AnimatorState.Drift:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Starts when an attracting wind's power exceeds 0.5 while stuck to an edge. Ends when the
		/// wind is gone or its power is below 0.5, whether stuck or not. A power of exactly 0.5
		/// keeps the current status.
		/// </summary>
		void checkStuckInWind()
		{
			if (stuckInWind)
			{
				if (!wind || wind.power < 0.5f) //<0.5
				{
					stuckInWindEnd();
				}
			}
			else if (wind && wind.power > 0.5f && stick.isSticked) //>0.5
			{
				stuckInWindBegin();
			}
		}

		void stuckInWindBegin()
		{
			stuckInWind = true;
			// The flag is set before the event is sent, in both begin and end.
			var evt = new StuckOnPlatformEvent{sender = this, state = StuckOnPlatformEvent.State.Start};
			gameObject.sendEvent(evt);
		}

		void stuckInWindEnd()
		{
			stuckInWind = false;
			var evt = new StuckOnPlatformEvent{sender = this, state = StuckOnPlatformEvent.State.Stop};
			gameObject.sendEvent(evt);
		}

		void IEventListener<BounceQuery>.onEvent(BounceQuery _query)
		{
			// Bounces are also accepted for up to 2 frames after leaving the fall state.
			_query.acceptBounce = states.current == states.fall || (states.prev == states.fall && states.currentStateFrameCounter <= 2);
		}

		void IEventListener<BounceEvent>.onEvent(BounceEvent _bounce)
		{
			states.bounce.bounce = _bounce;
			states.current = states.bounce;
		}

		void IEventListener<StuckOnPlatformEvent>.onEvent(StuckOnPlatformEvent _event)
		{
			// A Stop while not stuck is ignored, so it neither forces idle nor fires the off
			// trigger.
			if(_event.state == StuckOnPlatformEvent.State.Stop && !states.idle.stuckOnPlatform)
				return;

			states.idle.stuckOnPlatform = _event.state == StuckOnPlatformEvent.State.Start;
			states.idle.allowEdgeTransitionDuringStuckOnPlatform = _event.allowEdgeTransition;
			states.current = states.idle;

			switch (_event.state)
			{
				case StuckOnPlatformEvent.State.Start:
					animator.SetTrigger(AnimatorParameters.stuckOnPlatformOnHash);
					break;
				case StuckOnPlatformEvent.State.Stop:
					animator.SetTrigger(AnimatorParameters.stuckOnPlatformOffHash);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		void IEventListener<StickingShapeEvent>.onEvent(StickingShapeEvent _event)
		{
			// Only an explosion impulse while stuck makes the player jump off.
			if(_event.state != StickingShapeEvent.State.ExplodeImpulse)
				return;
			
			if(!stick.isSticked)
				return;

			states.idle.jumpFromUnstickPlatformEvent();
		}

		void IEventListener<TwistReleaseSequenceEvent>.onEvent(TwistReleaseSequenceEvent _event)
		{
			// Merge-mode releasables are ignored until part 2 of the save is complete. A second
			// event during an active release is also ignored.
			if (_event.releasable.mode == TwistReleasableMode.Merge && !GameSave.current.part2Complete)
				return;
			if(states.current == states.twistRelease)
				return;

			states.twistRelease.param.evt = _event;
			states.current = states.twistRelease;
		}

		void IEventListener<TravelRibbonEvent>.onEvent(TravelRibbonEvent _event)
		{
			// Ignoring the event while already travelling keeps the running trip's payload from
			// being replaced. The teleport, meteor, puddle and infinite-fall entries follow the
			// same rule.
			if(states.current == states.travelRibbon)
				return;

			states.travelRibbon.@event = _event;
			states.current = states.travelRibbon;
		}
		
		void IEventListener<TeleportEvent>.onEvent(TeleportEvent _event)
		{
			if(states.current == states.teleport)
				return;

			states.teleport.@event = _event;
			states.current = states.teleport;
		}

		void IEventListener<RitualSteleEvent>.onEvent(RitualSteleEvent _event)
		{
			_event.stele.onPlayer(this, _event);
		}

		void IEventListener<WindStim>.onEvent(WindStim _data)
		{
			var otherWind = _data.wind;
			if(!otherWind || !otherWind.canAttractPlayer)
				return;
			// Only winds that can attract the player are tracked. Enter stores the wind, and any
			// other stim state clears it.
			wind = _data.state == StimEventState.Enter ? otherWind : null;
		}

		void IEventListener<ClimbRibbonEvent>.onEvent(ClimbRibbonEvent _event)
		{
			states.climb.spline = _event.spline;
			states.current = states.climb;
		}

		void IEventListener<GrantPowerEvent>.onEvent(GrantPowerEvent _event)
		{
			// Modes other than the three listed leave the powers unchanged.
			switch (_event.mode)
			{
				case GrantPowerMode.Add:
					addPowers(_event.powerMask);
					break;
				case GrantPowerMode.Remove:
					removePowers(_event.powerMask);
					break;
				case GrantPowerMode.Set:
					setPowers(_event.powerMask);
					break;
			}
			
		}
		
		void IEventListener<GardianGrantSeasonSequenceEvent>.onEvent(GardianGrantSeasonSequenceEvent _event)
		{
			states.current = states.gardianGrantSeason;
		}

		void IEventListener<GiveControlBackEvent>.onEvent(GiveControlBackEvent _event)
		{
			// Forwarded only while the guardian sequence state is active.
			if(states.current != states.gardianGrantSeason)
				return;

			states.gardianGrantSeason.onEvent(_event);
		}

		void IEventListener<WindStoneTravelEvent>.onEvent(WindStoneTravelEvent _event)
		{
			// Wind-stone travel starts only from a fall that began as a jump.
			if (states.current != states.fall || !states.fall.param.isJump)
				return;

			states.travelWindStone.eventParam = _event;
			states.current = states.travelWindStone;
		}

		void IEventListener<AnchorEvent>.onEvent(AnchorEvent _event)
		{
			states.anchor.anchorEvent = _event;
			states.current = states.anchor;
		}

		void IEventListener<VortexGrabEvent>.onEvent(VortexGrabEvent _data)
		{
			// Requires the Spirit power unless the vortex state is set to enter regardless.
			if(!states.insideVortex.enterStateRegardlessPower && !hasPower(Power.Spirit))
				return;
			states.insideVortex.vortexGrabEvent = _data;
			states.current = states.insideVortex;
		}

		void IEventListener<EelExpulseEvent>.onEvent(EelExpulseEvent _data)
		{
			states.eelExpulse.expulse = _data;
			states.current = states.eelExpulse;
		}
		
		void IEventListener<MeteorTravelEvent>.onEvent(MeteorTravelEvent _data)
		{
			if(states.current == states.travelMeteor)
				return;

			states.travelMeteor.param.evt = _data;
			states.current = states.travelMeteor;
		}

		#region Animation Event Trigger
		
		public void animationTriggerEvent(AnimationEventType _eventType)
		{
			switch (_eventType)
			{
				case AnimationEventType.Jump:
					states.idle.doJump();
					break;
				case AnimationEventType.EndClimb:
					states.grab.onClimbExit();
					break;
				// Re-enables movement from the animation event, before the animator's UTurn exit
				// runs endUTurn. At most one of these branches matches, because only one state can
				// be current.
				case AnimationEventType.EndUturn:
					canMoveOnUturn = true;
					
					if (states.current == states.fall)
						states.fall.onEndUTurn();
					if(states.current == states.infiniteFall)
						states.infiniteFall.onEndUTurn();
					else if (states.current == states.idle)
						states.idle.onEndUTurn();
					else if (states.current == states.swim)
						states.swim.onEndUTurn();
					
					break;
				case AnimationEventType.CantUturnOnUturn:
					cantUturnOnUturn = true;
					break;
			}
		}

		/// <summary>
		/// Counts time only in idle, sit and swim. The timer keeps its value while in other states.
		/// When it reaches the target, a random additive event fires and a new interval is drawn
		/// between the min and max.
		/// </summary>
		void updateRandomEvents()
		{
			if(states.current != states.idle && states.current != states.sit && states.current != states.swim)
				return;

			randomAnimEventTime += Time.deltaTime;
			if(randomAnimEventTime < nextRandomAnimEventTime)
				return;
			
			parameters.random = UnityEngine.Random.value;
			parameters.triggerAdditiveRandomEvent();
			
			setNextRandomAnimEventTime(UnityEngine.Random.Range(
				randomAdditiveAnimIntervalMin, 
				randomAdditiveAnimIntervalMax)
			);
		}
		
		/// <summary>
		/// Also zeroes the timer, so _t is measured from this call.
		/// </summary>
		public void setNextRandomAnimEventTime(float _t)
		{
			nextRandomAnimEventTime = _t;
			randomAnimEventTime = 0f;
		}
		#endregion
		
		#endregion

		#region Fog Repulsion

		public bool isOnFog
		{
			// Uses Unity's implicit bool conversion on the stored fog transform.
			get { return currentFog; }
		}
		
		public float fogRepealDirection { get; private set; }

		public float fogEntranceX { get; private set; }

		void IEventListener<FogStim>.onEvent(FogStim _data)
		{
			// On Enter, records the entry x and the side of the fog centre the player is on. For
			// example, player x 12 and fog x 10 give +1. Mathf.Sign returns 1 for a difference of
			// 0. Any other state clears the fog.
			currentFog = _data.state == StimEventState.Enter ? _data.sender.gameObject.transform : null;

			if (currentFog)
			{
				fogEntranceX = transform.position.x;
				fogRepealDirection = Mathf.Sign(transform.position.x-currentFog.position.x);
				feedbackPlayer.play(Feedback.bank.fox.repulsedByFog);
			}
		}
		
		#endregion

		#region Puddle Entrance
		
		void IEventListener<PuddleGrabRequest>.onEvent(PuddleGrabRequest _data)
		{
			if (!hasPower(Power.Spirit))
			{
				_data.acceptRequest = false;
				return;
			}

			_data.acceptRequest = true;
		}

		void IEventListener<PuddleGrabEvent>.onEvent(PuddleGrabEvent _data)
		{
			if(states.current == states.travelPuddle)
				return;

			states.travelPuddle.param.puddle = _data.puddle;
			states.current = states.travelPuddle;
		}
		#endregion

		#region Scripted Movement

		internal void infiniteFall(PlayerInfiniteFallGameplayArea _context)
		{
			if (states.current == states.infiniteFall)
				return;

			states.infiniteFall.param.context = _context;
			states.current = states.infiniteFall;
		}

		/// <summary>
		/// Places the player at _from and launches a fall that is flagged as a jump and a bounce
		/// with a custom gravity multiplier. Velocity is _dir * _impulseSpeed, so a non-unit _dir
		/// also scales the speed. A lock duration of float.MaxValue keeps the bounce air-control
		/// lock for the whole fall.
		/// </summary>
		public void triggerJumpFromCutscene(PhysicsCurveContext _context, Vector3 _from, Vector2 _dir, float _impulseSpeed, float _gravityMultiplier)
		{
			transform.position2d((Vector2)_from);
			velocity = _dir * _impulseSpeed;
			states.fall.param.bounceAirControlLockDuration = float.MaxValue;
			states.fall.param.isJump = true;
			states.fall.param.isJumpPlayAnim = true;
			states.fall.param.isBounce = true;
			states.fall.param.bounceContext = _context;
			states.fall.param.useCustomGravityMultiplier = true;
			states.fall.param.customGravityMultiplier = _gravityMultiplier;
			states.current = states.fall;
		}

		#endregion
		
		[Serializable]
		protected abstract class State
		{
			public abstract bool canOpenSeasonSelector();
			public abstract bool canYap();
			
			public void init(PlayerController _owner)
			{
				owner = _owner;
			}

			protected PlayerController owner { get; private set; }
			
			public virtual void onStateEnter(){}
			public virtual void onStateExit(){}
			public virtual void onStateUpdate(float _dt){}
			public virtual void onStateFixedUpdate(float _dt){}

			public string name
			{
				get { return GetType().Name.removeStart("State"); }
			}

			protected GameObject gameObject
			{
				get { return owner.gameObject; }
			}

			protected Transform2D  transform2D
			{
				get { return owner.transform2D; }
			}
			
			protected Transform  transform3D
			{
				get { return owner.transform; }
			}

			protected StateList states
			{
				get { return owner.states; }
			}

			protected float timeInState
			{
				get { return owner.states.currentStateTimer; }
			}

			protected float frameInState
			{
				get { return owner.states.currentStateFrameCounter;  }
			}

			protected Gamepad gamepad
			{
				get { return owner.gamepad; }
			}

			protected StickOnShape stick
			{
				get { return owner.stick; }
			}

			protected Vector2 gravity
			{
				get { return owner.gravity; }
			}

			protected Animator animator
			{
				get { return owner.animator; }
			}

			protected AnimatorParameters parameters
			{
				get { return owner.parameters; }
			}
		}


		[Serializable]
		protected class StateInfiniteFall : State
		{
			public struct Param
			{
				public PlayerInfiniteFallGameplayArea context;
			}

			public Param param;

			[Header("Movement")]
			public float moveVelocityMax = 10f;
			public float moveVelocityMaxSmoothFactor = 0.9f;

			[Header("Input"), Tooltip("Ignore gamepad input if under this limit")]
			public float minGamepadInput = 0.1f;
			
			public float moveYMaxDelta = 5f;
			public float limitSmoothDist = 2f;

			public float standAngle = 30f;
			public float addAngle = 40f;

			float basePosY;

			float speedEval;
			Vector2 moveVelocity;
			float  deltaYFactor;
			
			
			public override void onStateEnter()
			{
				base.onStateEnter();
				parameters.isInfiniteFalling = true;
				animator.Play(AnimatorParameters.infiniteFallingHash);
				// The vertical offset applied in computeMovement is measured from this entry
				// height.
				basePosY = transform2D.position.y;
			}

			public override void onStateExit()
			{
				base.onStateExit();
				parameters.isInfiniteFalling = false;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				
				// Movement runs before speedEval is refreshed, so computeMovement uses the
				// previous frame's speedEval.
				computeMovement(_dt);
				
				speedEval = states.fall.xSpeedInfluence.Evaluate(parameters.normalized2DSpeed.x);
				// Equals 1.3 minus at least 0.3, so at most 1.0. A speedEval of 0.8 gives 0.5.
				parameters.jumpBlendFactor = 1.3f - Mathf.Max(speedEval, 0.3f);
				// Tilt in degrees is standAngle - addAngle * speedEval, mirrored by faceDirection.
				// That is 30° at rest and -10° at full speed with the defaults.
				owner.visual.up = (Quaternion.AngleAxis( (standAngle-addAngle*speedEval) * owner.faceDirection , Vector3.forward)*Vector3.up);
				
			}

			public void onStartUTurn()
			{
				
				animator.CrossFadeInFixedTime(AnimatorParameters.infiniteFallUturnHash, 0.2f);
			}
			public void onEndUTurn()
			{
				
				animator.CrossFadeInFixedTime(AnimatorParameters.infiniteFallingHash, 0.2f);
			}

			void computeMovement(float _dt)
			{
				Vector2 dir = owner.gamepad.leftStick;
				

				bool movePressed = false;
				
				// The dead zone is compared on squared length. Input past it is normalized, so any
				// tilt moves at full target speed.
				if (dir.sqrMagnitude < minGamepadInput * minGamepadInput)
					dir = Vector2.zero;
				else
				{
					movePressed = true;
					dir.Normalize();
				}
					
				
				if(movePressed)
					dir = dir.rotate(Manager.camera.angle);
					
				
				Vector2 velocityTarget = dir * moveVelocityMax;

				// Eases toward the target by clamp01(dt * factor) each frame, about 0.015 at 60
				// fps with the default 0.9.
				moveVelocity += (velocityTarget - moveVelocity) * Mathf.Clamp01(_dt * moveVelocityMaxSmoothFactor);

				Vector2 velocity = moveVelocity;

				Vector2 final = owner.transform2D.position;

				Vector2 max = param.context.wrapArea.rect.worldOffsetMax();
				Vector2 min = param.context.wrapArea.rect.worldOffsetMin();
				// Speed toward an edge of the wrap area scales down with distance over
				// limitSmoothDist and is zero at or past the edge. For example, 1 unit from max.x
				// with a limit distance of 2 halves the speed.
				if (velocity.x > 0f)
				{
					if (final.x >= max.x)
						velocity.x = 0f;
					else
						velocity.x *= smoothXVelocityAtLimitFactor(final.x, max.x);
				}
				else if(velocity.x < 0f)
				{
					if (final.x <= min.x)
						velocity.x = 0f;
					else
						velocity.x *= smoothXVelocityAtLimitFactor(final.x, min.x);
				}
					
					

				velocity.y = 0f;

				Vector2 impulse = velocity * _dt;
				Vector2 finalPos = owner.transform.position2d() + impulse;

				deltaYFactor = Mathf.Lerp(deltaYFactor, speedEval, _dt * 10f * speedEval);

				// Position is written directly. The y offset eases toward speedEval *
				// moveYMaxDelta below the entry height, so a speedEval of 1 with the default 5
				// settles 5 units lower.
				owner.transform.position2d(new Vector2(finalPos.x, basePosY - deltaYFactor*moveYMaxDelta));
				// Passes 0 when the stick is idle or a u-turn is running, and updateFlip ignores a
				// value of 0.
				owner.updateFlip(movePressed && !owner.isUTurning ? owner.inputFactor : 0f);
			}

			float smoothXVelocityAtLimitFactor(float _pos, float _limit)
			{
				return Mathf.Clamp01(Mathf.Abs(_limit - _pos) / limitSmoothDist);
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

		[Serializable]
		protected class StateTravelPuddle : State
		{
			public override bool canOpenSeasonSelector() { return false; }
			public override bool canYap() { return false; }

			public struct Params
			{
				public WaterPuddle puddle;

				public void reset()
				{
					puddle = null;
				}
			}
			public Params param;

			public override void onStateEnter()
			{
				base.onStateEnter();

				owner.StartCoroutine(puddleTravelCoroutine());
			}

			IEnumerator puddleTravelCoroutine()
			{
				// The region and link channel are copied before param is reset, so the rest of the
				// sequence no longer depends on the state's param. A null puddle ends the
				// coroutine without doing anything.
				WaterPuddle puddle = param.puddle;
				if (puddle)
				{
					RegionId regionIdTo = puddle.dependencyRegionId;
					int linkChannel = puddle.linkChannel;
					param.reset();
					
					Manager.ui.fade.fadeOut(1f, true);
					yield return Wait.forSeconds(1f);
					
					// Unity's null check catches a puddle destroyed during the fade. The fade is
					// then reversed without leaving the region.
					if (!puddle)
					{
						// Puddle was destroyed
						Manager.ui.fade.fadeIn(1f, true);
						yield break;
					}
					

					Manager.ui.loadingScreen.show(true, true);
					
					// Position and region are recorded before the player is deactivated, so the
					// sequence can return there if no exit puddle exists.
					Vector2 posBeforeInactive = owner.transform.position2d();
					RegionId regionFrom = Manager.main.playerRegionId;
					owner.setInactive();
					GameSave.current.saveToStorage();
					
					yield return Manager.streaming.transitionToRegion(regionFrom, regionIdTo);

					// The exit is the puddle in the destination region that shares the link
					// channel.
					WaterPuddle exit = WaterPuddleManager.findLinkedWaterPuddle(linkChannel, regionIdTo);
					if (!exit)
					{
						// revert changes
						yield return Manager.streaming.transitionToRegion(regionIdTo, regionFrom);
						owner.teleportTo(posBeforeInactive, _faceRight: true, _teleportCamera: true);
						Manager.ui.loadingScreen.hide(0.2f);
						Manager.ui.loadingScreen.hide();
						Manager.ui.fade.fadeIn(1f, true);
						yield break;
					}


					exit.prepareForTeleport();

					Vector2 teleportPos = exit.transform.position2d() + Vector2.up; // 1 unit above puddle
					owner.teleportTo(teleportPos, _faceRight: owner.isFacingRight, _teleportCamera: true);

					Vector2 playerPos = owner.transform.position2d();
					Checkpoint checkpoint = CheckpointManager.getNearestCheckpoint(playerPos, regionIdTo);
					// A nearby checkpoint is validated in the direction the player faces.
					if (checkpoint && (checkpoint.nearPos(playerPos))) // If a checkpoint is nearby
					{
						checkpoint.validate(Checkpoint.FacingMode.PlayerFacing);
					}

					owner.resetEffects();
					yield return Manager.ui.loadingScreen.hide(0.2f);
					Manager.ui.fade.fadeIn(1f, true);
					
					Manager.ui.regionName.display(regionIdTo);
				}
			}

			public override void onStateExit()
			{
				base.onStateExit();
				// Clears the puddle reference when the state is left, whether or not the coroutine
				// has finished.
				param.reset();
			}
		}
	}
}
