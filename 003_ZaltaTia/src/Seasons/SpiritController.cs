/*
 * A spirit character runs on a small state machine: Update points the spirit input actions at a
 * device, saves the previous position, runs the current state, then measures the actual velocity
 * from the position change and stretches the visual along it. Each nested State gets its owner
 * through init, and StateList swaps states by calling onStateExit on the old one, resetting the
 * state timer and calling onStateEnter on the new one. Events from the IEventListener interfaces
 * are passed on only when the matching state is current, so a state never receives another state's
 * events. Setup is lazy: checkInit builds the state array and picks the first state from startMode
 * the first time Start or an entry point such as appear, hide or putToSleep runs.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using FarseerPhysics.Unity;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Swing;
using ZaltaTia;
using Swing.Farseer;
using Swing.Farseer.Stick;
using InControl;

namespace ZaltaTia.Seasons
{
	
	public abstract class SpiritController : BaseMonoBehaviour<SpiritController>,
													 IEventListener<TriggerData>,
													 IEventListener<SeasonSpiritTutorialEvent>,
													 IEventListener<SeasonSpiritTutorialMoveEvent>,
													 IEventListener<RitualSteleEvent>,
													 IEventListener<SeasonSpiritTutorialSeasonEvent>,
													 IEventListener<WindStim>,
													 IEventListener<BounceQuery>,
													 IEventListener<BounceEvent>,
													 IEventListener<TeleportDebugEvent>,
													 IEventListener<TeleportDebugQuery>,
													 IEventListener<EnterPlayerEvent>,
													 IEventListener<FullscreenYapStim>,
													 IEventListener<SeasonSpiritTutorialChangeAbilityEvent>,
													 IAttractable,
													 ICutsceneCursorMove,
													 IPlayerController
	{
		/// <summary>
		/// Undefined skips input device routing, microphone enabling, player-spirit registration
		/// and black bands; the two opening kinds only change the trail chosen when the spirit has
		/// no season power.
		/// </summary>
		public enum Type
		{
			Undefined,
			RealWorldOpening,
			SpiritWorldOpening,
		}

		/// <summary>
		/// Read once by selectFirstState; ControllerByAi starts in the idle state and hands control
		/// to the AI in waiting mode.
		/// </summary>
		public enum StartMode
		{
			Hidden,
			ControllerByAi,
			SeasonTutorial,
			Idle,
			Sleep,
			BaitFox
		}

		
		/// <summary>
		/// Each member's value is the bit index used by PowerMask and hasPower, so reordering
		/// members changes which bit each one maps to.
		/// </summary>
		public enum Power
		{
			Spring,
			Summer,
			Autumn,
			Winter,
			PossessFox
		}

		/// <summary>
		/// Bits are 1 &lt;&lt; Power, so Winter is 1 &lt;&lt; 3 = 8 and PossessFox is 16; only the
		/// four season bits count toward hasAnySeasonPower.
		/// </summary>
		[Flags]
		public enum PowerMask
		{
			Spring = 1 << (int)Power.Spring,
			Summer = 1 << (int)Power.Summer,
			Autumn = 1 << (int)Power.Autumn,
			Winter = 1 << (int)Power.Winter,
			PossessFox = 1 << (int)Power.PossessFox
		}

		

		[HeaderAttribute("behaviour")]
		public Type type;
		public StartMode startMode;
		
		/// <summary>
		/// Base for the spirit's states; init must run before any other member because every helper
		/// property reads through owner. The hooks are empty, so subclasses override only what they
		/// need.
		/// </summary>
		[Serializable]
		protected abstract class State
		{
			public void init(SpiritController _owner)
			{
				this.owner = _owner;
			}


			protected SpiritController owner { get; private set; }


			public virtual void onStateEnter()
			{
			}
			public virtual void onStateExit()
			{
			}
			public virtual void onStateUpdate(float _dt)
			{
			}


			public string name
			{
				get { return GetType().Name.removeStart("State"); }
			}

			protected GameObject gameObject
			{
				get { return owner.gameObject; }
			}
			protected PlayerController.Transform2D transform2D
			{
				get { return owner.transform2D; }
			}
			protected Transform transform3D
			{
				get { return owner.transform; }
			}
			protected StateList states
			{
				get { return owner.states; }
			}
			/// <summary>
			/// Time since this state was entered; StateList resets it on each switch and advances
			/// it after each update.
			/// </summary>
			protected float timeInState
			{
				get { return owner.states.currentStateTimer; }
			}
			protected Gamepad gamepad
			{
				get { return owner.gamepad; }
			}
		}

		/// <summary>
		/// Has no behaviour of its own: while it is current the spirit ignores input, does not
		/// move, and idle-only events such as wind, bounce and attraction are not passed on.
		/// </summary>
		[Serializable]
		protected class StateIdleCutscene : State
		{
			
		}

		/// <summary>
		/// Falls under gravity until its shape cast hits an edge, then sticks to that edge and
		/// slides along it with the left stick while the visual and emitters bob above it.
		/// </summary>
		[Serializable]
		protected class SpiritStateBaitFox : State
		{
			public enum Substates
			{
				ReachingStickPos,
				Idle
			}
			
			
			/// <summary>
			/// Set to ReachingStickPos on each enter; detectCollisions switches it to Idle on the
			/// first hit, and nothing switches it back during the same visit.
			/// </summary>
			public Substates substate;
			/// <summary>
			/// Added to the position as a constant per-second offset while falling, not integrated
			/// as an acceleration.
			/// </summary>
			public Vector2 gravity;

			[HeaderAttribute("Movement")]
			public float moveVelocityMax = 10f;
			public float moveVelocityMaxSmoothFactor = 0.9f;
			
			public float windVelocityMaxSmoothFactor = 5f;
			public float impulseVelocityMaxSmoothFactor = 5f;
			public float speed = 15f;
			public float smoothFactor = 0.05f;
			[TooltipAttribute("Ignore gamepad input if under this limit")]
			public float minGamepadInput = 0.1f;

			[HeaderAttribute("Fly params")]
			public Transform visual;
			public Transform emitters;			
			public float flyingHeight;
			public float oscilationSpeedMult;
			public float oscilationSizeMult;

			
			/// <summary>
			/// Velocity parts: move follows the stick, impulse decays to zero, and velocity is
			/// their sum, which is only used once stuck to an edge.
			/// </summary>
			private Vector2 moveVelocity;
			private Vector2 impulseVelocity;
			private Vector2 velocity;

			/// <summary>
			/// The stick's walkOnWall value saved on enter, since this state forces it off and exit
			/// must put it back.
			/// </summary>
			private bool walkOnWallRestore;

			public override void onStateEnter()
			{
				base.onStateEnter();

				substate = Substates.ReachingStickPos;
				owner.transform.parent.transform.positionZ(0f);

				walkOnWallRestore = owner.stick.walkOnWall;
				owner.stick.walkOnWall = false;
			}
			public override void onStateExit()
			{
				base.onStateExit();

				owner.stick.walkOnWall = walkOnWallRestore;

				// Only updateFlyingPos moves the visual and emitters, and it runs only in the Idle
				// substate, so their offsets are reset only if that substate was reached.
				if (substate != Substates.Idle){
					return;
				}
				visual.localPosition = Vector2.zero;
				emitters.localPosition = Vector2.zero;
			}
			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				// Velocity is smoothed every frame in both substates, so stick input given while
				// falling carries over once the spirit is stuck.
				computeVelocity(_dt);

				switch (substate){
					case Substates.ReachingStickPos:
						updateFallingMovement(_dt);
						break;
					case Substates.Idle:
						updateStickedMovement(_dt);
						updateFlyingPos(_dt);
						break;
				}
				if (owner.gamepad.yap.WasPressed){
					owner.feedbackPlayer.play(Feedback.bank.spirit.yap);
				}
			}

			/// <summary>
			/// Same input shaping as the idle state: stick values under minGamepadInput count as
			/// zero, others are normalised to length 1 and rotated by the camera angle, so speed
			/// does not depend on how far the stick is pushed. With the default 0.1, a stick at
			/// (0.05, 0.05) has squared length 0.005, under 0.01, and is ignored.
			/// </summary>
			private void computeVelocity(float _dt)
			{
				Vector2 dir = owner.gamepad.leftStick;
				bool hasGamepadMoveAction = false;
				if (dir.sqrMagnitude < minGamepadInput * minGamepadInput) {
					dir = Vector2.zero;	
				}
				else {
					hasGamepadMoveAction = true;
					dir.Normalize();
				}

				if (hasGamepadMoveAction)
				{
					dir = dir.rotate(Manager.camera.angle);
				}
				
				
				Vector2 moveVelocityTarget = dir * moveVelocityMax;
				
				
				// Exponential approach with the factor clamped to 1 so a long frame cannot
				// overshoot: with dt 0.02 and factor 0.9, moveVelocity closes 1.8% of the gap this
				// frame.
				moveVelocity += (moveVelocityTarget - moveVelocity) * Mathf.Clamp01(_dt * moveVelocityMaxSmoothFactor);
				impulseVelocity += (Vector2.zero - impulseVelocity) * Mathf.Clamp01(_dt * impulseVelocityMaxSmoothFactor);

				
				velocity = moveVelocity + impulseVelocity;
			}

			/// <summary>
			/// While falling, only the horizontal stick component moves the spirit; vertical motion
			/// comes only from gravity.
			/// </summary>
			private void updateFallingMovement(float _dt)
			{
				Vector2 deltaPos = moveVelocity * _dt;
				deltaPos.y = 0f;
				deltaPos += gravity * _dt;

				Vector2 pos = owner.transform.position2d() + deltaPos;

				
				
				owner.transform.position2d(detectCollisions(pos));
			}

			/// <summary>
			/// Casts the stick shape from the current position to the requested one; on a hit it
			/// switches to the Idle substate, sticks to that edge and returns the time-of-impact
			/// position, otherwise the requested position passes through unchanged.
			/// </summary>
			private Vector2 detectCollisions(Vector2 _newPos)
			{
				Vector2 pos = transform2D.position;

				var cast = owner.stick.shapeCastEdge(pos, _newPos);
				if (!cast.success){
					return _newPos;
				}
				substate = Substates.Idle;
				owner.stick.stick(cast);

				return cast.posAtTOI;
			}

			private void updateStickedMovement(float _dt)
			{
				var velocity = this.velocity * _dt;
				
				var finalPos = moveAndCollide(owner.transform.position2d(), velocity);

				owner.transform.position2d(finalPos);
			}

			/// <summary>
			/// Projects the frame's move on the stuck edge: cosAngle is the signed length of the
			/// unit move direction's projection on the edge direction, so only the part of the move
			/// along the edge is travelled. A zero move normalises to zero and gives no travel.
			/// Unlike the idle state this never unsticks and passes false to moveAlongEdge.
			/// </summary>
			private Vector2 moveAndCollide(Vector2 _pos, Vector2 _deltaPos)
			{
				Vector2 finalPos = _pos + _deltaPos;
				Vector2 stickDir = owner.stick.stickEdge.dir;

				Vector2 dir = _deltaPos.normalized;
				

				Vector2 dirT = dir;
				float cosAngle = dirT.project(owner.stick.stickEdge.dir).dot(stickDir);

				Vector2 posT; 
				owner.stick.moveAlongEdge(cosAngle * _deltaPos.magnitude, 0f, false, out finalPos, out posT);

				return finalPos;
			}

			/// <summary>
			/// The target height is flyingHeight plus a sine of the state timer, so it swings by
			/// oscilationSizeMult around it; interpolateTo eases the visual toward that target, and
			/// the emitters copy the eased height so both stay aligned.
			/// </summary>
			private void updateFlyingPos(float _dt)
			{
				float h = flyingHeight;
				h += Mathf.Sin(owner.states.currentStateTimer * oscilationSpeedMult) * oscilationSizeMult;

				h = Math2d.interpolateTo(visual.localPosition.y, h, _dt, 1f);

				visual.localPosition = new Vector3(visual.localPosition.x, h);
				emitters.localPosition = new Vector3(emitters.localPosition.x, h);
			}
			
			
			/// <summary>
			/// A new impulse replaces the current one only if it is at least as strong; a weaker
			/// one is dropped. With a current impulse of (3, 0) and a new one of (0, 2), 9 &gt; 4,
			/// so nothing changes. By default it also zeroes the stick velocity so input does not
			/// work against the push.
			/// </summary>
			public void addImpulse(Vector2 _dir, float _value, bool _cancelMoveVelocity = true)
			{
				Vector2 impulse = _dir * _value;
				if (impulseVelocity.sqrMagnitude > impulse.sqrMagnitude){
					return;
				}
				if (_cancelMoveVelocity){
					moveVelocity = Vector2.zero;
				}
				impulseVelocity = impulse;
			}
		}

		/// <summary>
		/// Used by fearExpulseToPoint: point and speed must be set before the state becomes
		/// current, since the update reads them without checks.
		/// </summary>
		[Serializable]
		protected class StateReachPosition : State
		{
			public Transform point { get; set; }
			public float speed { get; set; }

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				Vector2 pos = owner.transform.position2d();
				Vector2 toPos = point.transform.position2d();
				// Lerp by dt * speed closes a fixed fraction of the remaining gap each frame, for
				// example 10% with dt 0.02 and speed 5, so the spirit slows as it nears the point
				// and the 0.01 tolerance below is what ends the state.
				pos = Vector2.Lerp(pos, toPos, _dt * speed);
				owner.transform.position2d(pos);

				if (pos.approx(toPos, 0.01f))
				{
					states.current = states.idle;
				}
			
			}

		}
		
		/// <summary>
		/// Does nothing per frame; awaken switches to idle before pushing upward, because
		/// owner.addImpulse only reaches the idle or bait-fox state when it is current.
		/// </summary>
		[Serializable]
		protected class StateSleep : State
		{
			public float impulse = 20f;
			
			public void awaken()
			{
				owner.states.current = owner.states.idle;
				owner.addImpulse(Vector2.up, impulse);
			}
			
		}

		/// <summary>
		/// Entering stops the trail feedback, deactivates the object and destroys it.
		/// </summary>
		[Serializable]
		protected class StateDestroyed : State
		{
			public override void onStateEnter()
			{
				owner.setActive(false);
				GameObjectExt.destroy(owner.gameObject);
			}
		}

		
		/// <summary>
		/// Guides the player along a chain of cinematic paths linked by next and prev. It first
		/// travels in a straight line to the path, optionally waits for the player, then each frame
		/// handles yap timing, a season-change sub-machine and a movement sub-machine that keeps
		/// the spirit at a distance from the player measured along the path. Move and season events
		/// are ignored until the tutorial is in progress.
		/// </summary>
		[Serializable]
		protected class StateSeasonTutorial : State
		{
			/// <summary>
			/// yapCount yaps, each within maxDelayBetweenYap seconds of the previous one, trigger a
			/// season change; the same values pace the yap preview.
			/// </summary>
			[Serializable]
			public class ChangeSeasonOnYap
			{
				public float maxDelayBetweenYap = 1f;
				public int yapCount = 2;
			}

			/// <summary>
			/// Pending scripted change: the event, time since the current season sub-state began,
			/// and the season to go back to when the change is temporary.
			/// </summary>
			private struct ChangeSeasonParam
			{
				public SeasonSpiritTutorialSeasonEvent evt;
				public float timer;
				public Season restoreSeason;
			}

			/// <summary>
			/// Straight-line trip from the spirit's position to its entry point on the path, with
			/// the distance covered so far.
			/// </summary>
			private struct ReachData
			{
				public float distance;
				public float distanceDone;
				public Vector2 from;
				public Vector2 to;
			}

			private enum TutorialState
			{
				NotStarted,
				ReachingPath,
				WaitingForPlayerProximity,
				InProgress
			}

			private enum MoveState
			{
				NotMoving,
				MoveToEndOfPath,
				MovingInFrontOfPlayerAutoReverse,
				CutsceneMove
			}

			private enum ChangeSeasonState
			{
				Nothing,
				ChangeSeason,
				RestoreSeason,
				ChangeSeasonOnYap
			}

			public float maxSpeed = 10f;
			public float speedSmoothness = 0.9f;
			public float moveSignSmoothness = 0.9f;
			
			public float thresholdDistBeforeMoving;//when starting cinematic
			public FloatRange distanceToPlayerRange = new FloatRange(7f, 17f);
			public float maxTimeOffScreenBeforeEnterAgain = 5f;
			public float maxTimeReturnToScreen = 3f;
		
			public float autoChangeSeasonDelay = 7f;
			public float doYapPreviewSchemeCooldown = 10f;
			/// <summary>
			/// Multiplier on speedSmoothness; reset to 1 on every move-state change and scaled by
			/// interruptMove.
			/// </summary>
			private float speedSmoothnessFactor = 1f;
			/// <summary>
			/// Scales the target speed: eased toward 0 while a yap season change is pending and
			/// back toward 1 otherwise, so the spirit slows to a halt before the season flips.
			/// </summary>
			private float targetSpeedChangeSeasonFactor = 1f;
			/// <summary>
			/// Direction along the path in -1..1; moveSign eases toward moveSignTarget, so a
			/// reversal slows down and passes through zero.
			/// </summary>
			private float moveSignTarget = 1f;
			private float moveSign = 1f;

			private bool m_reactToYap = true;
			public bool reactToYap{ 
				get {
					return m_reactToYap;
				}
				set {
					this.m_reactToYap = value;	
				}
			}

			
			

			[SerializeField]
			private ChangeSeasonOnYap changeSeasonOnYap;
			/// <summary>
			/// Season used when a yap change fires while the world already shows the spirit's own
			/// season.
			/// </summary>
			private Season seasonToRestoreOnYap;
			
			
			/// <summary>
			/// cinematicPathInit is the head of the path chain; cinematicPath is the part currently
			/// walked, and distance is measured along that part only.
			/// </summary>
			private CinematicPath cinematicPathInit;
			private CinematicPath cinematicPath;
			/// <summary>
			/// Set on enter to yap preview plus season change; the ability event, yap handling and
			/// cutscene moves add or remove flags.
			/// </summary>
			SeasonSpiritTutorialChangeAbilityMask ability;

			private float speed;
			private float targetSpeed;
			private float timeOutOfScreen;
			/// <summary>
			/// Counts down every in-progress frame; a preview may start only once it is negative,
			/// and starting one resets it to the cooldown.
			/// </summary>
			private float timeLeftBeforeNextYapScheme;
			private float distance;
			private bool waitPlayer;
			private TutorialState tutorialState;
			private MoveState moveState;
			
			private ChangeSeasonState changeSeasonState;
			private ChangeSeasonParam changeSeasonParam;

			private ReachData reachData;

			private bool subjectEnabledRestore;

			/// <summary>
			/// A request for the current state is ignored, so speedSmoothnessFactor is only reset
			/// to 1 on a real change.
			/// </summary>
			private void goToMoveState(MoveState _moveState)
			{
				if (moveState == _moveState)
				{
					return;
				}
				moveState = _moveState;
				speedSmoothnessFactor = 1f;

				switch (moveState)
				{
					case MoveState.MoveToEndOfPath:

						break;
					case MoveState.MovingInFrontOfPlayerAutoReverse:
						break;
				}
			}

			/// <summary>
			/// Stops path movement; _speedFactor scales how fast the speed eases down and is
			/// applied after goToMoveState resets the factor. If already stopped there is no reset,
			/// so repeated calls multiply, for example 0.5 twice gives 0.25.
			/// </summary>
			public void interruptMove(float _speedFactor = 1f)
			{
				goToMoveState(MoveState.NotMoving);
				speedSmoothnessFactor *= _speedFactor;
			}

			public void moveInFrontOfPlayer()
			{
				goToMoveState(MoveState.MovingInFrontOfPlayerAutoReverse);
			}

			/// <summary>
			/// Only the first start event counts. It takes the path for the spirit's season and
			/// aims the straight-line trip either at the path start or, with
			/// joinNearestPointOnPath, at the closest point over the whole chain, which also sets
			/// the current part and distance. The spirit is then reparented under the path's parent
			/// while keeping its world position.
			/// </summary>
			internal void onEvent(SeasonSpiritTutorialEvent _eventData)
			{
				if (tutorialState != TutorialState.NotStarted)
				{
					return;
				}
				
				cinematicPathInit = Manager.gameplay.global.getSpiritTutorialPath(owner.getSeasonPower());
				cinematicPath = cinematicPathInit;

				reachData.from = owner.transform2D.position;
				if (_eventData.joinNearestPointOnPath){
					getWorldPos2dAtDistanceOnEntirePath(cinematicPathInit, owner.transform2D.position, out reachData.to, out cinematicPath, out distance);
				}
				else{
					reachData.to = cinematicPath.getWorldPos2dAtDistance(0);
				}
				reachData.distance = Vector2.Distance(reachData.from, reachData.to);
				reachData.distanceDone = 0;
				
				waitPlayer = _eventData.waitPlayer;
				tutorialState = TutorialState.ReachingPath;

				goToMoveState(MoveState.MovingInFrontOfPlayerAutoReverse);
			
				var pos = owner.transform.position;
				owner.transform.parent = cinematicPath.transform.parent;
				owner.transform.position = pos;
			}

			/// <summary>
			/// Walks the chain through next until it runs out and keeps the part whose closest
			/// point is nearest by squared distance; on a tie the earlier part stays. With no head
			/// part the outputs stay zero, null and zero.
			/// </summary>
			private void getWorldPos2dAtDistanceOnEntirePath(CinematicPath _pathInit, Vector2 _posInit, out Vector2 _pos, out CinematicPath _pathPart, out float _distanceOnPath)
			{
				CinematicPath pathPart = _pathInit;
				float minDistance = float.MaxValue;
				_distanceOnPath = 0f;
				_pathPart = null;
				_pos = Vector2.zero;
				
				for(; pathPart; )
				{
					var d = pathPart.getClosestDistance(_posInit);
					var sqrDistance = (_posInit - pathPart.getWorldPos2dAtDistance(d)).sqrMagnitude;
					if (sqrDistance < minDistance)
					{
						minDistance = sqrDistance;
						_distanceOnPath = d;
						_pathPart = pathPart;
						_pos = _pathPart.getWorldPos2dAtDistance(d);
					}
					
					pathPart = pathPart.next;
				}
			}

			/// <summary>
			/// MoveToNextStop only restarts a move already under way and is ignored when stopped;
			/// the deprecated value behaves like MoveInFrontOfPlayerAuto.
			/// </summary>
			internal void onEvent(SeasonSpiritTutorialMoveEvent _eventData)
			{
				if (tutorialState != TutorialState.InProgress)
				{
					return;
				}

				switch (_eventData.move)
				{
					case SpiritTutorialMoveType.MoveInFrontOfPlayerAuto:
						goToMoveState(MoveState.MovingInFrontOfPlayerAutoReverse);
						break;
					case SpiritTutorialMoveType.MoveToEndOfPath:
						goToMoveState(MoveState.MoveToEndOfPath);
						break;
					case SpiritTutorialMoveType.DeprecatedUseMoveInFrontOfPlayerAutoReverse:
						goToMoveState(MoveState.MovingInFrontOfPlayerAutoReverse);
						break;
					case SpiritTutorialMoveType.Stop:
						goToMoveState(MoveState.NotMoving);
						break;
					case SpiritTutorialMoveType.MoveToNextStop:
						if (moveState != MoveState.NotMoving)
						{
							goToMoveState(MoveState.MoveToEndOfPath);
						}
						break;
				}

				// Only DisableSubject has an effect; the subject state saved on enter is put back
				// on exit.
				switch (_eventData.camera)
				{
					case SpiritTutorialCameraType.DisableSubject:
						if (owner.subject != null)
						{
							owner.subjectEnabled(false);
						}
						break;
				}
			}

			/// <summary>
			/// Overwrites any pending change and restarts its timer here, even when already in
			/// ChangeSeason and goToChangeSeasonState returns early.
			/// </summary>
			internal void onEvent(SeasonSpiritTutorialSeasonEvent _eventData)
			{
				if (tutorialState != TutorialState.InProgress)
				{
					return;
				}
				changeSeasonParam.evt = _eventData;
				changeSeasonParam.timer = 0;
			
				goToChangeSeasonState(ChangeSeasonState.ChangeSeason);
			
			}
			
			/// <summary>
			/// Saves the camera subject state and enables it so exit can restore it, resets the
			/// abilities to yap preview plus season change, and records the current world season as
			/// the yap fallback.
			/// </summary>
			public override void onStateEnter()
			{
				base.onStateEnter();

				if(owner.gpeActivatorEmitter)
					owner.gpeActivatorEmitter.enabled = true;
					
				ability = SeasonSpiritTutorialChangeAbilityMask.YapPreview | SeasonSpiritTutorialChangeAbilityMask.ChangeSeason;
				seasonToRestoreOnYap = Manager.seasons.season;

				subjectEnabledRestore = owner.isSubjectEnabled;
				owner.subjectEnabled(true);

				reactToYap = true;
			}

			public override void onStateExit()
			{
				base.onStateExit();
				
				if(owner.gpeActivatorEmitter)
					owner.gpeActivatorEmitter.enabled = false;

				cinematicPathInit = null;
				cinematicPath = null;


				owner.subjectEnabled(subjectEnabledRestore);
			}

			/// <summary>
			/// Each real change restarts the timer; going to Nothing also drops the pending event
			/// so its fields are no longer read.
			/// </summary>
			private void goToChangeSeasonState(ChangeSeasonState _state)
			{
				if (changeSeasonState == _state)
				{
					return;
				}

				changeSeasonState = _state;
				changeSeasonParam.timer = 0;

				switch (changeSeasonState)
				{
					case ChangeSeasonState.Nothing:
						changeSeasonParam.evt = null;
						break;
				}
			}

			/// <summary>
			/// Order matters: yap timeout, then the season sub-machine, which sets
			/// targetSpeedChangeSeasonFactor, then movement, which reads it in moveAlongPath, then
			/// the off-screen timer, so the move states see the previous frame's off-screen time.
			/// </summary>
			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				if (tutorialState == TutorialState.NotStarted)
				{
					return;
				}

				switch (tutorialState)
				{
					case TutorialState.ReachingPath:
						{
							// Arrival is judged by distance covered, and a zero-length trip ends
							// at once instead of dividing by zero below.
							if (reachData.distanceDone >= reachData.distance || reachData.distance.approx(0f, 1e-6f))
							{
								tutorialState = waitPlayer ? TutorialState.WaitingForPlayerProximity : TutorialState.InProgress;
								return;
							}
							targetSpeed = maxSpeed;
							var speedDelta = targetSpeed - speed;
							speed += speedDelta * Mathf.Clamp01(_dt * speedSmoothness);

							// Progress is distance covered over trip length, so 3 of 12 units puts
							// the spirit a quarter of the way along the line.
							reachData.distanceDone += speed * _dt;
							var t = Mathf.Clamp01(reachData.distanceDone / reachData.distance);
							owner.transform2D.position = Vector2.Lerp(reachData.from, reachData.to, t);
							return;
						}
					case TutorialState.WaitingForPlayerProximity:
						{
							// Starts once the player is far enough ahead along the path's starting
							// direction: the dot of that direction with the spirit-to-player
							// vector is compared with thresholdDistBeforeMoving.
							var dir = cinematicPath.getWorldDir2dAtDistance(0);
							var dirPlayer = Manager.main.player.transform.position2d() - owner.transform.position2d();
							if (dir.dot(dirPlayer) >= thresholdDistBeforeMoving){
								tutorialState = TutorialState.InProgress;
							}
							return;
						}
				}

				// Once more than maxDelayBetweenYap has passed since the last yap, the partial
				// sequence is dropped, and a preview of the yap pattern plays if that ability is
				// set and its cooldown has run out.
				if (reactToYap && yapCount > 0 && Time.time - lastYapTime > changeSeasonOnYap.maxDelayBetweenYap)
				{
					clearYapCount();
					if (ability.hasFlag(SeasonSpiritTutorialChangeAbility.YapPreview) && timeLeftBeforeNextYapScheme < 0)
					{
						timeLeftBeforeNextYapScheme = doYapPreviewSchemeCooldown;
						owner.StartCoroutine(doYapScheme());
					}
				}

				changeSeasonParam.timer += _dt;
				
				switch (changeSeasonState)
				{
					case ChangeSeasonState.ChangeSeason:
					{
						// Waits the event's delay only while reacting to yaps; the timer keeps
						// running otherwise, so if the delay has already passed the change fires
						// as soon as reacting resumes.
						if (reactToYap && changeSeasonParam.timer >= changeSeasonParam.evt.delay)
						{
							changeSeasonParam.timer = 0;
							
							// The world season before the change is kept so a timed change can
							// revert to it after revertChangeDuration.
							changeSeasonParam.restoreSeason = Manager.seasons.season;
							owner.changeSeasonRegardlessPower(changeSeasonParam.evt.season);
							goToChangeSeasonState(changeSeasonParam.evt.useRevertChangeDuration
								? ChangeSeasonState.RestoreSeason
								: ChangeSeasonState.Nothing);
						}
						break;
					}
					case ChangeSeasonState.RestoreSeason:
					{
						if (changeSeasonParam.timer >= changeSeasonParam.evt.revertChangeDuration)
						{
							owner.changeSeasonRegardlessPower(changeSeasonParam.restoreSeason);
							goToChangeSeasonState(ChangeSeasonState.Nothing);
						}
						break;
					}

					case ChangeSeasonState.Nothing:
						targetSpeedChangeSeasonFactor = Math2d.interpolateTo(targetSpeedChangeSeasonFactor, 1f, _dt, 8f);
						break;

					// The spirit slows first; when the factor drops under 0.1 the season flips to
					// the spirit's season, or to seasonToRestoreOnYap if the world already shows
					// it. A Spring spirit in an Autumn world changes it to Spring; a later yap
					// sequence, with the fallback now Autumn, changes it back.
					case ChangeSeasonState.ChangeSeasonOnYap:
						targetSpeedChangeSeasonFactor = Math2d.interpolateTo(targetSpeedChangeSeasonFactor, 0f, _dt, 8f);
						if (reactToYap && targetSpeedChangeSeasonFactor < 0.1f)
						{
							var currentSeason = owner.getSeasonPower();

							owner.changeSeasonRegardlessPower(Manager.seasons.season == currentSeason
								? seasonToRestoreOnYap
								: currentSeason);
							goToChangeSeasonState(ChangeSeasonState.Nothing);
						}
						break;
				}

				switch (moveState)
				{
					// The direction eases to zero while moveAlongPath keeps running so speed
					// decays smoothly; after maxTimeOffScreenBeforeEnterAgain seconds off screen
					// the spirit goes back to following the player.
					case MoveState.NotMoving:
						targetSpeed = 0f;
						moveSignTarget = 0;
						moveSign = Math2d.interpolateTo(moveSign, moveSignTarget, _dt, moveSignSmoothness);
						
						moveAlongPath(_dt, moveSign);

						if (timeOutOfScreen > maxTimeOffScreenBeforeEnterAgain)
						{
							goToMoveState(MoveState.MovingInFrontOfPlayerAutoReverse);
						}
						break;
					case MoveState.MovingInFrontOfPlayerAutoReverse:
					{
						// getPlayerAttractPosition returns the point to follow and whether it
						// comes from the closest camera; the two branches measure the gap to it
						// differently.
						bool toClosestCamera;
						var playerPos = SeasonSpiritTutorialManager.getPlayerAttractPosition(out toClosestCamera);

						float d = cinematicPath.getClosestDistance(playerPos);
						var dClosePlayer = d;
						if (!toClosestCamera)
						{
							// Also tries a point 3 units above the followed one and keeps
							// whichever of the two path distances is nearer the spirit's own.
							var playerPosP = playerPos + Vector2.up*3;
							var dClosePlayerP = cinematicPath.getClosestDistance(playerPosP);
							dClosePlayer = Math.Abs(d - distance) < Math.Abs(dClosePlayerP - distance)
								? d
								: dClosePlayerP;
						
							// distToPlayer is positive when the spirit is further along the path
							// than the player. Up to the range minimum it moves forward, above the
							// maximum it moves back, in between it holds. With the 7..17 defaults,
							// a gap of 5 moves forward, 20 moves back and 10 holds; a negative gap
							// also moves forward.
							var distToPlayer = distance - dClosePlayer;
							bool tooClose = distToPlayer > distanceToPlayerRange.min;
							bool tooFar = distToPlayer > distanceToPlayerRange.max;
							if (!tooClose)
							{
								targetSpeed = maxSpeed;							
								moveSignTarget = 1;
							}
							else if (tooFar)
							{
								targetSpeed = maxSpeed;							
								moveSignTarget = -1;
							}
							else
							{
								targetSpeed = 0;
								moveSignTarget = 0;
							}

							// Too long off screen overrides the gap rule and heads toward the
							// player: back when ahead of them, forward otherwise.
							if (timeOutOfScreen > maxTimeOffScreenBeforeEnterAgain)
							{
								targetSpeed = maxSpeed;
								moveSignTarget = distToPlayer > 0 ? -1 : 1;
							}
						}
						else
						{
							// Camera case: within 3 units it holds; beyond that it heads toward
							// the point, back when ahead of it, with maxSpeed scaled by
							// homotheticTransform mapping the 3..10 distance onto 0.1..1.
							var distToPlayer = distance - dClosePlayer;
							var dMinMax = new FloatRange(3f, 10f);
							var distToPlayerAbs = Mathf.Abs(distToPlayer);
							bool tooFar = distToPlayerAbs > dMinMax.min;
							if (tooFar)
							{
								targetSpeed = maxSpeed*Math2d.homotheticTransform(dMinMax.min, dMinMax.max, 0.1f, 1f, distToPlayerAbs);						
								moveSignTarget = -Mathf.Sign(distToPlayer);
							}
							else
							{
								targetSpeed = 0;
								moveSignTarget = 0;
							}
						}

						moveSign = Math2d.interpolateTo(moveSign, moveSignTarget, _dt, moveSignSmoothness);
						moveAlongPath(_dt, moveSign);
						break;
					}
					// Moves forward with sign 1, ignoring moveSign, until the end of the last path
					// part clamps the distance.
					case MoveState.MoveToEndOfPath:
						targetSpeed = maxSpeed;
						moveAlongPath(_dt);
						break;
					// Position is set by onCutsceneMove during a cutscene move, so nothing moves
					// here.
					case MoveState.CutsceneMove:break;
				}

				if (Manager.camera.contains(owner.transform.position2d()))
				{
					timeOutOfScreen = 0f;
				}
				else
				{
					timeOutOfScreen += _dt;
				}
				timeLeftBeforeNextYapScheme -= _dt;
			}

			/// <summary>
			/// Eases speed toward the scaled target, advances distance by speed times sign, then
			/// carries any overflow into the neighbouring part: 3 units past the end of a 20-unit
			/// part puts the spirit 3 units into the next part, capped at that part's length;
			/// before the start it lands at prev's length plus the negative remainder, clamped to
			/// the part. At either end of the chain the distance is clamped and the spirit halts.
			/// </summary>
			private void moveAlongPath(float _dt, float _sign = 1f)
			{
				speed = Math2d.interpolateTo(speed, targetSpeed * targetSpeedChangeSeasonFactor, _dt, speedSmoothness * speedSmoothnessFactor);

				distance += speed * _dt * _sign;

				if (distance > cinematicPath.ribbon.totalLength)
				{
					if (cinematicPath.next)
					{
						var d = distance - cinematicPath.ribbon.totalLength;
						cinematicPath = cinematicPath.next;
						distance = Mathf.Min(d, cinematicPath.ribbon.totalLength);
					}
					else
					{
						distance = cinematicPath.ribbon.totalLength;
					}
				}
				else if (distance < 0)
				{
					if (cinematicPath.prev)
					{
						cinematicPath = cinematicPath.prev;
						distance = Mathf.Clamp(cinematicPath.ribbon.totalLength + distance, 0, cinematicPath.ribbon.totalLength);
					}
					else
					{
						distance = 0;
					}
				}
			
				
				owner.transform2D.position = cinematicPath.getWorldPos2dAtDistance(distance);

			}

			/// <summary>
			/// Plays the season's tutorial yap yapCount times, spaced maxDelayBetweenYap apart, the
			/// same count and spacing the player's yaps must match; reactToYap is checked only
			/// once, before the first yap.
			/// </summary>
			private IEnumerator doYapScheme()
			{
				if(reactToYap){
					for (int i = 0; i < changeSeasonOnYap.yapCount; i++)
					{
						switch (owner.getSeasonPower())
						{
							case Season.Autumn:
								owner.feedbackPlayer.play(Feedback.bank.spirit.yapTutoAutumn);
								break;
							case Season.Winter:
								owner.feedbackPlayer.play(Feedback.bank.spirit.yapTutoWinter);
								break;
							case Season.Spring:
								owner.feedbackPlayer.play(Feedback.bank.spirit.yapTutoSpring);
								break;
							case Season.Summer:
								owner.feedbackPlayer.play(Feedback.bank.spirit.yapTutoSummer);
								break;
						}
						yield return ZaltaTia.Wait.forSeconds(changeSeasonOnYap.maxDelayBetweenYap);
					}
				}
			}

			/// <summary>
			/// Consecutive yaps counted by the fullscreen yap handler and the Time.time of the
			/// latest one.
			/// </summary>
			int yapCount;
			float lastYapTime;

			private  void clearYapCount()
			{
				yapCount = 0;
			}

			/// <summary>
			/// disable clears the event's mask bits, otherwise they are set; any partial yap
			/// sequence is dropped so it cannot finish under the new abilities.
			/// </summary>
			internal void onEvent(SeasonSpiritTutorialChangeAbilityEvent _event)
			{
				if (_event.disable)
				{
					ability &= ~_event.mask;
				}
				else
				{
					ability |= _event.mask;
				}

				clearYapCount();

			}

			/// <summary>
			/// Counts yaps on their Exit edge. A pending season change, a season transition, or
			/// having neither the cutscene nor the change ability drops the sequence. The first yap
			/// counts with delay 0; each later one must come within maxDelayBetweenYap of the
			/// previous, or the count drops to zero without it. At yapCount the fallback season is
			/// chosen, then either the first-time cutscene plays or ChangeSeasonOnYap starts.
			/// </summary>
			internal void onEvent(FullscreenYapStim _event)
			{
				if (_event.state != StimEventState.Exit){
					return;
				}

				if (changeSeasonState != ChangeSeasonState.Nothing || Manager.seasons.isTransitioning)
				{
					clearYapCount();
					return;
				}
				

				bool allowCutscene = ability.hasFlag(SeasonSpiritTutorialChangeAbility.CutsceneOnNextSeasonChange);
				bool allowChange = ability.hasFlag(SeasonSpiritTutorialChangeAbility.ChangeSeason);

				if (!allowCutscene && !allowChange)
				{
					clearYapCount();
					return;
				}

				var t = Time.time;
				var delay = yapCount == 0 ? 0 : t - lastYapTime;
				lastYapTime = t;

				if (delay <= changeSeasonOnYap.maxDelayBetweenYap)
				{
					++yapCount;
					if (yapCount == changeSeasonOnYap.yapCount)
					{
						clearYapCount();
					
						var spiritSeason = owner.getSeasonPower();
						var manageSeason = Manager.seasons.season;


						if (manageSeason != spiritSeason)
						{
							seasonToRestoreOnYap = manageSeason;
						}
						else
						{
							
							// World already in the spirit's season: the fallback follows a fixed
							// cycle, Autumn to Winter, Winter to Summer, Spring to Autumn and
							// Summer to Spring.
							switch (spiritSeason)
							{
								case Season.Autumn:
									seasonToRestoreOnYap = Season.Winter;
									break;
								case Season.Winter:
									seasonToRestoreOnYap = Season.Summer;
									break;
								case Season.Spring:
									seasonToRestoreOnYap = Season.Autumn;
									break;
								case Season.Summer:
									seasonToRestoreOnYap = Season.Spring;
									break;
							}
						}

						// First yap change with the cutscene ability: the quest is marked complete
						// so this branch runs once per save, the change ability replaces the
						// cutscene ability, and the cutscene plays; only when it cannot be found
						// does the season change directly.
						if(allowCutscene && !GameSave.current.isCompleted(Quest.FirstSeasonChange))
						{
							GameSave.current.setCompleted(Quest.FirstSeasonChange, -1);
							ability = ability.addFlag(SeasonSpiritTutorialChangeAbility.ChangeSeason);
							ability = ability.removeFlag(SeasonSpiritTutorialChangeAbility.CutsceneOnNextSeasonChange);
							var cutscene = CutsceneManager.getCutscene(CutsceneId.SeasonSpiritFirstTimeChangeSeason);
							if (cutscene != null)
							{
								cutscene.play();
							}
							else
							{
								goToChangeSeasonState(ChangeSeasonState.ChangeSeasonOnYap);
							}
						}
						else
						{
							ability = ability.addFlag(SeasonSpiritTutorialChangeAbility.ChangeSeason);
							goToChangeSeasonState(ChangeSeasonState.ChangeSeasonOnYap);
						}
					}
				}
				else
				{
					clearYapCount();
				}
			}

			/// <summary>
			/// Path distance when a cutscene move starts, used as its start when
			/// MoveFromExistingDistance is set, and the move state put back at its end when
			/// RestoreState is set.
			/// </summary>
			private float distanceOnCutsceneMoveBegin;
			private MoveState cutsceneMoveStateToRestore;


			/// <summary>
			/// Switching to CutsceneMove stops the update loop from moving the spirit; the context
			/// flags can also drop the camera subject, remove the yap abilities and remember the
			/// previous move state.
			/// </summary>
			internal void onCutsceneMoveBegin(CutsceneCursorMoveData _data)
			{
				distanceOnCutsceneMoveBegin = distance;
				var previousMoveState = moveState;
				goToMoveState(MoveState.CutsceneMove);
			
				if(_data.contextMask.hasFlag(CutsceneCursorMoveContext.CancelCameraSubject)){
					owner.subjectEnabled(false);
				}
				if(_data.contextMask.hasFlag(CutsceneCursorMoveContext.CancelPlayerInteraction))
				{
				
					ability = ability.removeFlag(SeasonSpiritTutorialChangeAbility.ChangeSeason);
					ability = ability.removeFlag(SeasonSpiritTutorialChangeAbility.YapPreview);
				}
				if(_data.contextMask.hasFlag(CutsceneCursorMoveContext.RestoreState))
				{
					cutsceneMoveStateToRestore = previousMoveState;
				}
			}

			/// <summary>
			/// Maps progress 0..1 through moveRange, a fraction of the cutscene path's length: on a
			/// 40-unit path with range 0.25..0.75, progress 0.5 places the spirit at 20 units.
			/// MoveFromExistingDistance replaces the range start with the spirit's fraction when
			/// the move began, and the cutscene's path becomes the current part so later path moves
			/// go on from there.
			/// </summary>
			internal void onCutsceneMove(CutsceneCursorMoveData _data, float _moveProgress01)
			{
				var t = _moveProgress01;
				var moveRange = _data.moveRange;
				var totalLength = _data.path.ribbon.totalLength;
				if (_data.contextMask.hasFlag(CutsceneCursorMoveContext.MoveFromExistingDistance))
				{
					moveRange.min = distanceOnCutsceneMoveBegin/totalLength;
				}
				
				var dist = totalLength*moveRange.lerp(t);
				distance = dist;
				cinematicPath = _data.path;
				owner.transform.position2d(cinematicPath.getWorldPos2dAtDistance(dist));
			}

			/// <summary>
			/// Without RestoreState the spirit stays in CutsceneMove and does not move along the
			/// path until a move event or interruptMove changes it; with it, moveState is assigned
			/// directly, skipping goToMoveState and its smoothing reset.
			/// </summary>
			internal void onCutsceneMoveEnd(CutsceneCursorMoveData _data)
			{
				goToMoveState(MoveState.CutsceneMove);
			
				if(_data.contextMask.hasFlag(CutsceneCursorMoveContext.RestoreState))
				{
					moveState = cutsceneMoveStateToRestore;
				}
			}
		}

		/// <summary>
		/// Moves in a straight line to where the player stood on entry, taking distance / speed
		/// seconds with eased progress, then returns to idle; later player movement is not
		/// followed. 10 units at speed 5 takes 2 seconds.
		/// </summary>
		[Serializable]
		protected class StateReachPlayer : State
		{
			public float speed = 5f;

			private float time;
			private float timeElasped;
			private Vector2 startPos;
			private Vector2 endPos;

			public override void onStateEnter()
			{
				base.onStateEnter();

				var player = Manager.main.player;
				startPos = owner.transform2D.position;
				endPos = player.transform2D.position;
				float dist = Vector2.Distance(endPos, startPos);
				time = dist / speed;
				timeElasped = 0f;
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				bool done = false;
				timeElasped += Time.deltaTime;
				if (timeElasped > time)
				{
					timeElasped = time;
					done = true;
				}

				float t = MathfExt.smooth(timeElasped / time);
				owner.transform2D.position = Vector2.Lerp(startPos, endPos, t);

				if (done)
				{
					states.current = states.idle;
				}
			}
		}
		
		
		/// <summary>
		/// Free flight: stick input, wind and decaying impulses sum to a velocity, and the move is
		/// swept against edges so the spirit sticks to surfaces, bounces off the repulse material,
		/// is pushed by nearby spirits and kept inside a visible dome, and can be pulled into an
		/// exit portal until destroyed.
		/// </summary>
		[Serializable]
		protected class StateIdle : State
		{
			public float moveVelocityMax = 10f;
			public float moveVelocityMaxSmoothFactor = 0.9f;
			public float windVelocityMaxSmoothFactor = 5f;
			public float impulseVelocityMaxSmoothFactor = 5f;
			public float linkRepulseVelocityMax = 20f;
			public float speed = 15f;
			public float smoothFactor = 0.05f;
			[DependsOn("repulseOtherSpirit")]
			public float repulseRadius = 3f;
			public float repulseTime = 0.2f;
			
			public FloatRange attractSpeedRange = new FloatRange(1f, 4f);
			public float attractSpeedIncrease = 2f;
			public float attractDoneRadius = 1.2f;
			
			[TooltipAttribute("Ignore gamepad input if under this limit")]
			public float minGamepadInput = 0.1f;
			
			
			

			
			private Vector2 moveVelocity;
			private Vector2 windVelocity;
			private Vector2 impulseVelocity;
			

			
			/// <summary>
			/// Winds touching the spirit, added once on enter and removed on exit; only kept up to
			/// date while idle, as other states never receive the stims.
			/// </summary>
			private readonly List<Wind> winds = new List<Wind>();
			/// <summary>
			/// repulseOtherSpirit puts this spirit in the shared repulsing list while idle;
			/// repulsedByOtherSpirit makes it react to the spirits in that list.
			/// </summary>
			public bool repulseOtherSpirit;
			public bool repulsedByOtherSpirit;

			public GameMaterial repulseGameMaterial;
			/// <summary>
			/// Reused for each cast hit to read that edge's game material and normal.
			/// </summary>
			private readonly Swing.Farseer.Stick.StickEdge castStickEdge = new StickEdge();

			
			
			public bool collideWithDome{ get { return dome && dome.visible; } }

			
			
			private float attractSpeed;
			public SpiritDome dome;

			private ShapeCastResult shapeCastResult;

		
			private bool isAttracted;
			private Transform attractionTr;
			private IAttractor attractor;

			/// <summary>
			/// Only an exit portal can attract the spirit, starting the pull toward the portal's
			/// transform at the minimum speed; any other attractor makes the spirit destroy itself
			/// a frame later, and the call reports false.
			/// </summary>
			public bool attract(IAttractor _attractor)
			{
				if (_attractor is SpiritExitPortal)
				{
					isAttracted = true;
					attractSpeed = attractSpeedRange.min;
					this.attractionTr = _attractor.attractionTransform();
					this.attractor = _attractor;
					attractor.attractionBegin(owner);
					return true;
				}
				owner.StartCoroutine(destroyCotourine());
				return false;
			}

			/// <summary>
			/// Waits one frame before switching to the destroyed state, so the current update and
			/// the attractionComplete call after it still run on a live object.
			/// </summary>
			private IEnumerator destroyCotourine()
			{
				yield return null;
				owner.states.current = owner.states.destroyed;
			}


			/// <summary>
			/// Static list shared by every spirit: idle spirits with repulseOtherSpirit add
			/// themselves on enter and remove themselves on exit or destroy.
			/// </summary>
			private static readonly List<StateIdle> repulsingSpirits = new List<StateIdle>(10);


			public override void onStateEnter()
			{
				base.onStateEnter();

				if (repulseOtherSpirit)
				{
					repulsingSpirits.Add(this);
				}
			}
			public override void onStateExit()
			{
				base.onStateExit();

				if (repulseOtherSpirit)
				{
					repulsingSpirits.Remove(this);
				}
			}

			/// <summary>
			/// Called from the owner's OnDestroy so a spirit destroyed while idle leaves the static
			/// list.
			/// </summary>
			internal void onDestroy()
			{
				if (repulseOtherSpirit)
				{
					repulsingSpirits.Remove(this);
				}
			}

			public void onEvent(WindStim _data)
			{
				// Winds of type None are ignored on both enter and exit.
				if (_data.wind.type == Wind.Type.None)
				{
					return;
				}
				
				switch (_data.state)
				{
					case StimEventState.Enter:
						winds.addOnce(_data.wind);
						break;
					case StimEventState.Exit:
						winds.Remove(_data.wind);
						break;
				}
			}

			internal void onEvent(BounceEvent _data)
			{
				addImpulse(_data.impulseDirection, _data.impulseSpeed);
			}

			/// <summary>
			/// Averages direction and speed over all winds touching the spirit. Each wind's
			/// direction is the world-space spline tangent at the closest point; on a closed spline
			/// it is blended by Slerp: fully tangent on the curve, and from 3 units away mostly
			/// toward a point one tangent step past the closest point. Speeds 4 and 8 give 6 times
			/// the mean direction, which is not renormalised.
			/// </summary>
			private Vector2 getWindVelocity()
			{
				if (winds.Count == 0)
				{
					return Vector2.zero;
				}
				
				Vector2 dir = Vector2.zero;
				float forceTotal = 0f;
				foreach (var wind in winds)
				{
					var pos = wind.spline.transform.InverseTransformPoint(owner.transform.position);
					var closestPoint = wind.spline.getClosestPoint(pos);

					float dist = wind.spline.getDistanceAtEdgeT(closestPoint.index, closestPoint.edgeT);
					var windDir = (Vector2) wind.spline.transform.TransformVector(wind.spline.getDirAtDistance(dist));
					
					forceTotal += wind.gameplaySpeed;
					
					if (wind.spline.closePolyline)
					{
						var windCenter = (Vector2) wind.spline.transform.TransformPoint(closestPoint.point);
						var windDirCenter = (windCenter + windDir - owner.transform.position2d()).normalized;

						var posOwner = owner.transform.position2d();
						var distToCenter = Vector2.Distance(posOwner, windCenter);
						var angle = Mathf.Lerp(1f, 0.2f, Mathf.Clamp01(distToCenter / 3f));
						var dirFin = (Vector2) Vector3.Slerp(windDirCenter, windDir, angle);

						dir += dirFin;
					}
					else
					{
						dir += windDir;
					}
				}
				dir /= winds.Count;
				forceTotal /= winds.Count;
				return dir * forceTotal;
			}

			
			
			
			
			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				update(_dt);
			}
			
			/// <summary>
			/// Same rule as the bait-fox state: only an impulse at least as strong as the current
			/// one replaces it.
			/// </summary>
			public void addImpulse(Vector2 _dir, float _value, bool _cancelMoveVelocity = true)
			{
				Vector2 impulse = _dir * _value;
				if (impulseVelocity.sqrMagnitude > impulse.sqrMagnitude){
					return;
				}
				if (_cancelMoveVelocity){
					moveVelocity = Vector2.zero;
				}
				impulseVelocity = impulse;
			}

			/// <summary>
			/// Each frame shapes stick input, computes the wind target, applies spirit and dome
			/// repulsion and a dash, then smooths the three velocity parts and sweeps the summed
			/// move. Repulsion and dash run before smoothing, so their impulses already start
			/// decaying this frame.
			/// </summary>
			private void update(float _dt)
			{
				Vector2 dir = owner.gamepad.leftStick;
				bool hasGamepadMoveAction = false;
				if (dir.sqrMagnitude < minGamepadInput * minGamepadInput) {
					dir = Vector2.zero;	
				}
				else {
					hasGamepadMoveAction = true;
					dir.Normalize();
				}

				if (hasGamepadMoveAction)
				{
					dir = dir.rotate(Manager.camera.angle);
				}
				
				
				Vector2 moveVelocityTarget = dir * moveVelocityMax;
				Vector2 windVelocityTarget = getWindVelocity();
				

				updateRepulseWithOtherSpirit();
				updateDomeRepulse();

				if (owner.gamepad.dash.WasPressed)
				{
					// Dash goes along the input direction, or straight up without input; it keeps
					// the move velocity and, like any impulse, loses to a stronger active one.
					addImpulse(hasGamepadMoveAction ? dir : Vector2.up, 20f, false);
					owner.feedbackPlayer.play(Feedback.bank.spirit.dash);
				}

				moveVelocity += (moveVelocityTarget - moveVelocity) * Mathf.Clamp01(_dt * moveVelocityMaxSmoothFactor);
				windVelocity += (windVelocityTarget - windVelocity) * Mathf.Clamp01(_dt * windVelocityMaxSmoothFactor);
				impulseVelocity += (Vector2.zero - impulseVelocity) * Mathf.Clamp01(_dt * impulseVelocityMaxSmoothFactor);

				
				var allVelocity = moveVelocity + windVelocity + impulseVelocity;
				var deltaPos = allVelocity * _dt;
				
				var finalPos = moveAndCollide(owner.transform.position2d(), deltaPos);



				// Attraction overrides the collided position by easing it toward the portal, while
				// the pull speed itself rises from the range minimum toward the maximum; inside
				// attractDoneRadius the destroy is scheduled and the attractor told.
				if (isAttracted)
				{
					var targetPos = attractionTr.position2d();
					finalPos = Math2d.interpolateTo(finalPos, targetPos, _dt, attractSpeed);
					attractSpeed = Math2d.interpolateTo(attractSpeed, attractSpeedRange.max, _dt, attractSpeedIncrease);
					
					if ((targetPos-transform2D.position).sqrMagnitude < attractDoneRadius*attractDoneRadius)
					{
						owner.StartCoroutine(destroyCotourine());
						attractor.attractionComplete(owner);
					}

				}
				
				owner.transform.position2d(finalPos);
				
				if (owner.gamepad.yap.WasPressed){
					owner.feedbackPlayer.play(Feedback.bank.spirit.yap);
				}
			}

			/// <summary>
			/// While stuck, a move to the negative cross side of the edge direction detaches the
			/// spirit and that frame's move is applied freely; otherwise the move is projected on
			/// the edge and slid along it. While free, the sweep sticks at the time-of-impact
			/// position, or for the repulse material cancels the move and pushes out along the edge
			/// normal at 1.1 times the current actual speed.
			/// </summary>
			private Vector2 moveAndCollide(Vector2 _pos, Vector2 _deltaPos)
			{
				Vector2 finalPos = _pos + _deltaPos;

				if (owner.stick.isSticked)
				{
					Vector2 stickDir = owner.stick.stickEdge.dir;

					
					Vector2 dir = _deltaPos.normalized;

					if (dir.cross(stickDir) < 0){
						owner.stick.unstick();	
					}
					else{
						Vector2 dirT = dir;
						float cosAngle = dirT.project(owner.stick.stickEdge.dir).dot(stickDir);

						Vector2 posT; 
						owner.stick.moveAlongEdge(cosAngle * _deltaPos.magnitude, 0f, true, out finalPos, out posT);
					}
					
				}
				else
				{
					shapeCastResult = owner.stick.shapeCastEdge(_pos, finalPos);
					if (shapeCastResult.success)
					{
						castStickEdge.init(shapeCastResult.fixture, shapeCastResult.index);
						var fixtureC = castStickEdge.gameMaterial;
						if (fixtureC == repulseGameMaterial) {
							finalPos = _pos;
							owner.stick.unstick();
							addImpulse(castStickEdge.normal, owner.actualSpeed * 1.1f);
						}
						else {
							finalPos = shapeCastResult.posAtTOI;
							owner.stick.stick(shapeCastResult);
						}
					}
				}

				return finalPos;
			}

			/// <summary>
			/// Keeps the whole body inside a visible dome: the allowed centre distance is dome
			/// radius minus stick radius, so a 10-unit dome and a 0.5 radius clamp the spirit to
			/// 9.5 units from the centre, with an inward impulse of 5 and a feedback each time.
			/// </summary>
			private void updateDomeRepulse()
			{
				
				if(dome && dome.visible){
					var posDiff = owner.transform2D.position - dome.transform.position2d();
					var dist = posDiff.magnitude;
					var r = dome.radius - owner.stick.radius;
					if (dist > r){
						var dir = posDiff / dist;
						owner.transform2D.position = dome.transform.position2d() + dir * r;
						owner.addImpulse(-dir, 5f);
						
						owner.feedbackPlayer.play(Feedback.bank.spirit.domeRepulse);
					}
				}
				
			}

			/// <summary>
			/// For each repulsing spirit whose radius contains this one, adds the unit direction
			/// away from it and pushes that spirit the other way at this spirit's actual speed;
			/// this spirit then gets the averaged direction at 1.5 times its speed. The average is
			/// not renormalised, so neighbours on opposite sides partly cancel.
			/// </summary>
			private void updateRepulseWithOtherSpirit()
			{
				if (!repulsedByOtherSpirit){
					return;
				}
				int spiritCount = 0;
				Vector2 repulseDir = Vector2.zero;
				foreach (var otherSpirit in repulsingSpirits){
					var r = otherSpirit.repulseRadius * otherSpirit.repulseRadius;
					var diffPos = transform2D.position - otherSpirit.transform2D.position;
					if (diffPos.sqrMagnitude < r){
						spiritCount++;
						var dir = diffPos.normalized;
						repulseDir += dir;

						otherSpirit.addImpulse(-dir, owner.actualSpeed);
					}
				}

				if (spiritCount > 0){
					repulseDir /= spiritCount;
					addImpulse(repulseDir, owner.actualSpeed * 1.5f);
				}
			}
			
		}

		/// <summary>
		/// Hides by deactivating every child object and unregistering the camera subject; exit
		/// reactivates all children, including any that were inactive before.
		/// </summary>
		[Serializable]
		protected class StateHidden : State
		{
			public override void onStateEnter()
			{
				base.onStateEnter();

				owner.stick.unstick();
				
				enableChild(false);
				Manager.camera.unregister(owner.subject);
			}
			public override void onStateExit()
			{
				base.onStateExit();
				
				enableChild(true);
			}
		
			private void enableChild(bool _value)
			{
				var childCount = owner.transform.childCount;
				for (int i = 0; i < childCount; i++)
				{
					owner.transform.GetChild(i).gameObject.SetActive(_value);
				}
			}
		}

		/// <summary>
		/// One serialized instance per state; current only accepts a non-null state, and
		/// setFirstState must run first because the setter calls onStateExit on the previous value.
		/// </summary>
		[Serializable]
		protected class StateList
		{
			public StateSleep sleep;
			public StateIdle idle;
			public StateIdleCutscene idleCutscene;
			public StateHidden hidden;
			public StateDestroyed destroyed;
			public StateSeasonTutorial seasonTutorial;
			public StateReachPlayer reachPlayer;
			public StateReachPosition reachPosition;
			public SpiritStateBaitFox baitFox;

			
			public float currentStateTimer { get; private set; }

			[NotNull]
			private State m_current;
			[NotNull]
			public State current
			{
				get { return m_current; }
				set
				{
					DebugExt.AssertException(value != null, "don't set currentState to null!");
					if (m_current == value){
						return;
					}
					// Exit runs before the timer reset and the new enter, so exit code still sees
					// the old state's time and enter code sees zero.
					m_current.onStateExit();
					currentStateTimer = 0f;
		
					m_current = value;
					m_current.onStateEnter();
				}
			}

			/// <summary>
			/// The timer advances after the update, so a state's first update sees zero.
			/// </summary>
			internal void update(float _dt)
			{
				current.onStateUpdate(_dt);
				currentStateTimer += _dt;
			}

			/// <summary>
			/// Bypasses the setter: no exit call on an unset previous state and no timer reset.
			/// </summary>
			public void setFirstState([NotNull] State _state)
			{
				m_current = _state;
				m_current.onStateEnter();
			}
		}
		
		/// <summary>
		/// Input adapter: raw picks the device, the AI's while it is in control, the null device
		/// while input is disabled, otherwise the main gamepad; the other properties read the
		/// spirit action set that updateInput points at that device.
		/// </summary>
		protected class Gamepad
		{
			public SpiritController owner { get; set; }
			
			public InputDevice raw
			{
				get
				{
					if (owner.ai && owner.ai.isInControl)
					{
						return owner.ai.raw;
					}
					if (owner.inputDisabled)
					{
						return InputDevice.Null;
					}
					return Manager.gamepad;
				}
			}

			public Vector2 leftStick
			{
				get { return new Vector2(leftStickX, leftStickY); }
			}
			public float leftStickX
			{
				// Opposing actions are subtracted and clamped, so both held fully give 0.
				get { return Mathf.Clamp(InputManager.inGameSpiritActions.moveRight - InputManager.inGameSpiritActions.moveLeft, -1, 1); }
			}
			public float leftStickY
			{
				get { return Mathf.Clamp(InputManager.inGameSpiritActions.moveUp - InputManager.inGameSpiritActions.moveDown, -1, 1); }
			}
			public PlayerAction yap
			{
				get { return InputManager.inGameSpiritActions.yap; }
			}
			public PlayerAction dash
			{
				get { return InputManager.inGameSpiritActions.dash; }
			}

			/// <summary>
			/// The fly cheat needs cheat support and both cheat buttons held together.
			/// </summary>
			public bool cheat
			{
				get
				{
					return PlayerController.supportCheat
						&& InputManager.inGameActions.cheatFly1
						&& InputManager.inGameActions.cheatFly2;	
				}
			}

			public bool cheatHyperSpeed
			{
				get
				{
					return InputManager.inGameActions.cheatHyperSpeed;	
				}
			}
		}
		
		[SerializeField]
		private StateList states;

		/// <summary>
		/// Built by initStates; while it is null or empty, checkInit treats the spirit as not yet
		/// set up.
		/// </summary>
		[NonSerialized]
		private State[] stateArray;

		/// <summary>
		/// Nesting count from beginDisableInput and endDisableInput; input is off while it is above
		/// zero, so each begin needs a matching end.
		/// </summary>
		private int disableInputCount;

		private readonly Gamepad gamepad = new Gamepad();

		
		/// <summary>
		/// Serialized as a MonoBehaviour and cast to ICameraSubject on each read; subjectEnabled
		/// and subjectTeleport return early when it is null.
		/// </summary>
		[SerializeField, InterfaceAttribute(typeof (ICameraSubject))]
		private BaseMonoBehaviour m_subject;
		private ICameraSubject subject
		{
			get { return (ICameraSubject)m_subject; }
		}
		

		[HeaderAttribute("stretch")]
		public Transform stretchRoot;
		public Transform stretchCompensateRoot;
		/// <summary>
		/// x is the squash across the motion and y the stretch along it, both reached at
		/// minMaxStrechSpeed.y; speeds at or under minMaxStrechSpeed.x keep scale 1.
		/// </summary>
		public Vector2 minMaxStrech = Vector2.one;
		public Vector2 minMaxStrechSpeed = new Vector2(0f, 2f);
		private Vector2 stretchTargetScale = Vector2.one;
		private Vector2 stretchScale = Vector2.one;
		private Vector2 stretchDir = Vector2.right;
		
		[HeaderAttribute("internal")]
		public GpeActivatorEmitter gpeActivatorEmitter;
		public StickOnShape stick;
		public SpiritAi ai;
		public AudioMicrophone microphone;
		public FeedbackPlayer feedbackPlayer;
		
		public PlayerController.Transform2D transform2D = new PlayerController.Transform2D();
		
		public Vector2 fixtureDelta{ get { return Vector2.zero; } }
		private Vector2 prevPos;
		
		/// <summary>
		/// Measured from the position change over the last update, not from any state's own
		/// velocity, so it includes collisions and path moves.
		/// </summary>
		private Vector2 actualVelocity;
		private Vector2 actualVelocityDir;
		private float actualSpeed;
		
		public void beginDisableInput()
		{
			disableInputCount++;
		}
		
		public void endDisableInput()
		{
			disableInputCount--;
		}

		public bool controlledByAi
		{
			get { return ai && ai.isInControl; }
		}
		
		/// <summary>
		/// True when any of the four season bits is set; PossessFox alone does not count.
		/// </summary>
		public bool hasAnySeasonPower()
		{
			return ((int)powers).hasAnyFlag((int)(PowerMask.Spring | PowerMask.Summer | PowerMask.Autumn | PowerMask.Winter));
		}

		[FormerlySerializedAs("startPowers")]
		public PowerMask powers;
		public bool hasPower(Power _power)
		{
			return ((int)powers).hasAnyFlag(1<<(int)_power);
		}

		/// <summary>
		/// Priority is Spring, Summer, Winter, then Autumn as the default, so a spirit with several
		/// powers picks the first in that order.
		/// </summary>
		public void changeSeason()
		{
			if (!hasAnySeasonPower())
			{
				return;
			}

			var season = Season.Autumn;
			if(hasPower(Power.Spring)){season = Season.Spring;}
			else if(hasPower(Power.Summer)){season = Season.Summer;}
			else if(hasPower(Power.Winter)){season = Season.Winter;}

			Manager.seasons.setSeason(season, feedbackPlayer);
		}

		public void changeSeasonRegardlessPower(Season _season)
		{
			Manager.seasons.setSeason(_season, feedbackPlayer);
		}
		
		public bool hasSeasonPower(Season season)
		{
			switch (season)
			{
				case Season.Autumn:
					return hasPower(Power.Autumn);
				case Season.Spring:
					return hasPower(Power.Spring);
				case Season.Summer:
					return hasPower(Power.Summer);
				case Season.Winter:
					return hasPower(Power.Winter);
			}
			return false;
		}

		/// <summary>
		/// Returns Autumn both for an Autumn power and for no season power; callers that need to
		/// tell them apart check hasAnySeasonPower.
		/// </summary>
		public Season getSeasonPower()
		{
			var season = Season.Autumn;
			if(hasPower(Power.Spring)){season = Season.Spring;}
			else if(hasPower(Power.Summer)){season = Season.Summer;}
			else if(hasPower(Power.Winter)){season = Season.Winter;}

			return season;
		}
		
		/// <summary>
		/// An Undefined spirit skips this and reads whatever device the action set already uses.
		/// </summary>
		private void updateInput()
		{
			if (type == Type.Undefined)
			{
				return;
			}

			InputManager.inGameSpiritActions.Device = gamepad.raw;
		}

		/// <summary>
		/// Keeps the last moving direction when stopped, maps speed to 0..1 between the speed
		/// bounds, and scales the stretch root along that direction. With bounds 0..2 and stretch
		/// (0.8, 1.2), speed 1 gives t 0.5, so 1.1 along the motion and 0.9 across it.
		/// </summary>
		private void updateStretch()
		{
			if (isMoving)
			{
				stretchDir = actualVelocityDir;
			}
			float t = Mathf.Clamp01((actualSpeed - minMaxStrechSpeed.x) / (minMaxStrechSpeed.y - minMaxStrechSpeed.x));
			float tx = Mathf.Lerp(1f, minMaxStrech.y, t);
			float ty = Mathf.Lerp(1f, minMaxStrech.x, t);
			stretchTargetScale = new Vector2(tx, ty);

			stretchScale = stretchTargetScale;
			
			stretchRoot.right = stretchDir;
			var rot = stretchRoot.localEulerAngles;
			rot.z *= -1f;
			stretchCompensateRoot.localEulerAngles = rot;
			
			
			
			

			stretchRoot.localScale = new Vector3(stretchScale.x, stretchScale.y, 1f);
		}

		private bool isMoving { get; set; }

		/// <summary>
		/// isMoving needs more than 0.001 units per second, so tiny drift keeps the previous
		/// stretch direction; when not moving the direction is zero.
		/// </summary>
		private void updateActualVelocity(float _dt)
		{
			actualVelocity = computeActualVelocity(_dt);
			actualSpeed = actualVelocity.magnitude;
			isMoving = actualSpeed > 0.001f;
			actualVelocityDir = isMoving ? actualVelocity.normalized : Vector2.zero;
		}

		/// <summary>
		/// Divides the frame's position change by dt; Update stores prevPos just before the state
		/// update, so this covers that update's motion.
		/// </summary>
		private Vector2 computeActualVelocity(float _dt)
		{
			Vector2 pos = transform.position2d();
			Vector2 differenceVector = pos - prevPos;
			return differenceVector / _dt;
		}

		private bool inputDisabled { get { return disableInputCount > 0; } }

		/// <summary>
		/// Runs init and the first-state choice once, as later calls find stateArray filled; entry
		/// points call it so they work even before Start.
		/// </summary>
		private void checkInit()
		{
			if (!stateArray.isNullOrEmpty())
			{
				return;
			}
			init();
			selectFirstState();
		}

		/// <summary>
		/// transform2D must be bound before any state runs, since the states read and write
		/// position through it.
		/// </summary>
		private void init()
		{
			transform2D.init(transform);
			gamepad.owner = this;
			initStates();

			if (microphone && type != Type.Undefined)
			{
				microphone.enabled = true;
			}
		}

		private void initStates()
		{
			stateArray = new State[]
			{
				states.hidden,
				states.idle,
				states.idleCutscene,
				states.sleep,
				states.destroyed,
				states.seasonTutorial,
				states.reachPlayer,
				states.reachPosition,
				states.baitFox
			};
			foreach (var state in stateArray)
			{
				state.init(this);
			}
		}

		/// <summary>
		/// ControllerByAi needs ai to be assigned; an unknown value throws.
		/// </summary>
		private void selectFirstState()
		{
			switch (startMode)
			{
				case StartMode.Hidden:
					states.setFirstState(states.hidden);
					break;
				case StartMode.ControllerByAi:
					states.setFirstState(states.idle);
					ai.beginControl(SpiritAi.Mode.Waiting);
					break;
				case StartMode.SeasonTutorial:
					states.setFirstState(states.seasonTutorial);
					break;
				case StartMode.Idle:
					states.setFirstState(states.idle);
					break;
				case StartMode.Sleep:
					states.setFirstState(states.sleep);
					break;
				case StartMode.BaitFox:
					states.setFirstState(states.baitFox);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Season spirits register with SeasonsSpirit, the camera subject starts disabled, and a
		/// typed spirit becomes the main player spirit, replacing any previous one; the trail
		/// restarts each time the object is enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.dummy_OnEnable();

			if (hasAnySeasonPower())
			{
				SeasonsSpirit.register(this);
			}
			subjectEnabled(false);

			if (type != Type.Undefined)
			{
				Manager.main.playerSpirit = this;
			}
			playFeedback();
		}

		/// <summary>
		/// Mirrors OnEnable, but clears playerSpirit only if it still points here, so another
		/// spirit's registration is kept.
		/// </summary>
		protected override void OnDisable()
		{
			base.dummy_OnDisable();

			if (hasAnySeasonPower())
			{
				SeasonsSpirit.unregister(this);
			}
			subjectEnabled(false);

			if (type != Type.Undefined && Manager.main.playerSpirit == this)
			{
				Manager.main.playerSpirit = null;
			}
		}

		private void setActive(bool _active)
		{
			if (!_active)
			{
				stopFeedback();
			}
			gameObject.SetActive(_active);
		}

		private void playFeedback()
		{
			feedbackPlayer.play(trailFeedback);
		}

		private void stopFeedback()
		{
			feedbackPlayer.stop(trailFeedback, false);
		}

		/// <summary>
		/// Without a season power, opening spirits use the playable trail and others the plain one;
		/// with one, the trail follows getSeasonPower's priority.
		/// </summary>
		private FeedbackController trailFeedback
		{
			get
			{
				if (!hasAnySeasonPower())
				{
					switch (type)
					{
						case Type.RealWorldOpening:
						case Type.SpiritWorldOpening:
							return Feedback.bank.spirit.trailPlayable;
						default:
							return Feedback.bank.spirit.trail;
					}
				}

				switch (getSeasonPower())
				{
					case Season.Autumn:
						return Feedback.bank.spirit.trailAutumn;
					case Season.Spring:
						return Feedback.bank.spirit.trailSpring;
					case Season.Summer:
						return Feedback.bank.spirit.trailSummer;
					case Season.Winter:
						return Feedback.bank.spirit.trailWinter;
					default:
						return Feedback.bank.spirit.trail;
				}
			}
		}

		protected override void Start()
		{
			base.dummy_Start();

			checkInit();
		}

		/// <summary>
		/// Skipped entirely while time is frozen, so the state timer and measured velocity hold.
		/// prevPos is captured just before the state update so the velocity measured after it
		/// covers only this frame.
		/// </summary>
		protected override void Update()
		{
			base.dummy_Update();

			if (Manager.main.isTimeFrozen)
			{
				return;
			}

			updateInput();

			float dt = Time.deltaTime;
			prevPos = transform.position2d();
			states.update(dt);
			updateActualVelocity(dt);
			updateStretch();
		}

		/// <summary>
		/// Drops the camera subject and removes the idle state from the shared repulsion list in
		/// case the object is destroyed while idle, where onStateExit does not run.
		/// </summary>
		protected override void OnDestroy()
		{
			base.dummy_OnDestroy();

			subjectEnabled(false);
			states.idle.onDestroy();
		}

		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
		}

		/// <summary>
		/// Stops the trail, deactivates and destroys the object without going through the destroyed
		/// state.
		/// </summary>
		private void onPossessDone()
		{
			setActive(false);
			var go = gameObject;
			destroy(ref go);
		}

		/// <summary>
		/// Waits for the end of the frame before switching to the tutorial state and starting it;
		/// the start event works from any state.
		/// </summary>
		private IEnumerator onSeasonSpiritTutorialEventEndOfFrame(SeasonSpiritTutorialEvent _data)
		{
			yield return new WaitForEndOfFrame();
			states.current = states.seasonTutorial;
			states.seasonTutorial.onEvent(_data);
		}

		void IEventListener<SeasonSpiritTutorialEvent>.onEvent(SeasonSpiritTutorialEvent _data)
		{
			StartCoroutine(onSeasonSpiritTutorialEventEndOfFrame(_data));
		}

		void IEventListener<RitualSteleEvent>.onEvent(RitualSteleEvent _data)
		{
			_data.stele.onSpirit(this, _data);
		}

		void IEventListener<SeasonSpiritTutorialMoveEvent>.onEvent(SeasonSpiritTutorialMoveEvent _data)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.onEvent(_data);
		}

		void IEventListener<SeasonSpiritTutorialSeasonEvent>.onEvent(SeasonSpiritTutorialSeasonEvent _data)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.onEvent(_data);
		}

		void IEventListener<WindStim>.onEvent(WindStim _data)
		{
			if (states.current != states.idle)
			{
				return;
			}
			states.idle.onEvent(_data);
		}

		/// <summary>
		/// Accepts every bounce; the bounce itself only applies while idle.
		/// </summary>
		void IEventListener<BounceQuery>.onEvent(BounceQuery _data)
		{
			_data.acceptBounce = true;
		}

		void IEventListener<BounceEvent>.onEvent(BounceEvent _data)
		{
			if (states.current != states.idle)
			{
				return;
			}
			states.idle.onEvent(_data);
		}

		bool IAttractable.attract(IAttractor _attractor)
		{
			if (states.current != states.idle)
			{
				return false;
			}
			return states.idle.attract(_attractor);
		}

		/// <summary>
		/// Ignored while already heading to a point, so the first target and speed hold until the
		/// state ends.
		/// </summary>
		public void fearExpulseToPoint(Transform _point, float _speed)
		{
			if (states.current == states.reachPosition)
			{
				return;
			}
			states.reachPosition.point = _point;
			states.reachPosition.speed = _speed;
			states.current = states.reachPosition;
		}

		public bool isFearExpulseToPoint
		{
			get { return states.current == states.reachPosition; }
		}

		/// <summary>
		/// prevPos and velocity are reset with the position so the jump is not measured as motion
		/// and does not stretch the visual.
		/// </summary>
		public void appear(Vector2 _appearPos, bool _idleCutscene = false)
		{
			checkInit();
			transform2D.position = _appearPos;
			actualVelocity = Vector2.zero;
			prevPos = _appearPos;

			if (_idleCutscene)
			{
				states.current = states.idleCutscene;
				return;
			}
			states.current = states.idle;
		}

		public void idleState()
		{
			states.current = states.idle;
		}

		public void hide()
		{
			checkInit();
			states.current = states.hidden;
		}

		void IEventListener<EnterPlayerEvent>.onEvent(EnterPlayerEvent _data)
		{
			onPossessDone();
		}

		/// <summary>
		/// Debug teleports go to this spirit only when the AI is not in control; the event also
		/// requires the idle state.
		/// </summary>
		void IEventListener<TeleportDebugQuery>.onEvent(TeleportDebugQuery _data)
		{
			_data.takeQuery = !ai.isInControl;
		}

		void IEventListener<TeleportDebugEvent>.onEvent(TeleportDebugEvent _data)
		{
			if (ai.isInControl)
			{
				return;
			}
			if (states.current != states.idle)
			{
				return;
			}

			// prevPos is reset so the teleport is not measured as velocity.
			transform.position2d((Vector2)_data.to);
			actualVelocity = Vector2.zero;
			prevPos = transform.position2d();

			var playerSubject = subject as PlayerCameraSubject;
			if (playerSubject != null)
			{
				playerSubject.onTeleport();
			}
		}

		void IEventListener<FullscreenYapStim>.onEvent(FullscreenYapStim _event)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.onEvent(_event);
		}

		void IEventListener<SeasonSpiritTutorialChangeAbilityEvent>.onEvent(SeasonSpiritTutorialChangeAbilityEvent _event)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.onEvent(_event);
		}

		public bool isSubjectEnabled { get; private set; }

		/// <summary>
		/// Does nothing without a subject, so isSubjectEnabled then keeps its old value. Enabling
		/// clears disableAutoRegister and registers with the camera, passing true for spirits
		/// without season power; disabling unregisters and sets disableAutoRegister.
		/// </summary>
		internal void subjectEnabled(bool _enabled)
		{
			if (subject == null){
				return;
			}

			isSubjectEnabled = _enabled;
			if (_enabled)
			{
				subject.disableAutoRegister = false;
				Manager.camera.register(subject, !hasAnySeasonPower());
			}
			else
			{
				Manager.camera.unregister(subject);
				subject.disableAutoRegister = true;
			}
		}

		internal void subjectTeleport()
		{
			if (subject == null){
				return;
			}
			subject.onTeleport();
		}

		/// <summary>
		/// Both rituals end by destroying the spirit through the destroyed state; their begin hooks
		/// do nothing.
		/// </summary>
		internal void possessRitualBegin()
		{
		
		}
		internal void possessRitualEnd()
		{	
			states.current = states.destroyed;
		}

		internal void seasonRitualBegin()
		{
		
		}
		internal void seasonRitualEnd()
		{
			states.current = states.destroyed;
		}

		internal void interruptTutorialMove(float _speedFactor = 1f)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.interruptMove(_speedFactor);
		}
		
		internal void moveInFrontOfPlayerTutorialMove()
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.moveInFrontOfPlayer();
		}

		internal void reachPlayer()
		{
			states.current = states.reachPlayer;
		}

		
		internal bool isReachingPlayer
		{
			get { return states.current == states.reachPlayer; }
		}
		
		internal bool isInTutorialState
		{
			get { return states.current == states.seasonTutorial; }
		}

		internal bool isYapping
		{
			get { return feedbackPlayer.isPlaying(Feedback.bank.spirit.yap); }
		}

		/// <summary>
		/// Only the idle and bait-fox states hold velocity, so impulses are dropped in any other
		/// state.
		/// </summary>
		internal void addImpulse(Vector2 _dir, float _value, bool _cancelMoveVelocity = true)
		{
			if (states.current == states.idle)
			{
				states.idle.addImpulse(_dir, _value, _cancelMoveVelocity);
			}
			else if (states.current == states.baitFox)
			{
				states.baitFox.addImpulse(_dir, _value, _cancelMoveVelocity);
			}
		}

		public void putToSleep()
		{
			checkInit();
			states.current = states.sleep;
		}

		/// <summary>
		/// Only acts from the sleep state.
		/// </summary>
		public void awaken()
		{
			checkInit();
			if (states.current != states.sleep)
			{
				return;
			}
			states.sleep.awaken();
		}

		public void goToBaitFoxState()
		{
			states.current = states.baitFox;
		}

		void ICutsceneCursorMove.onMoveBegin(CutsceneCursorMoveData _data)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.onCutsceneMoveBegin(_data);
		}

		void ICutsceneCursorMove.onMoveEnd(CutsceneCursorMoveData _data)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.onCutsceneMoveEnd(_data);
		}

		void ICutsceneCursorMove.onMove(CutsceneCursorMoveData _data, float _moveProgress01)
		{
			if (states.current != states.seasonTutorial)
			{
				return;
			}
			states.seasonTutorial.onCutsceneMove(_data, _moveProgress01);
		}

		/// <summary>
		/// Black bands show for typed spirits while the AI controls them, or while idle with a
		/// visible dome.
		/// </summary>
		internal bool shouldDisplayBlackBand()
		{
			if (type == Type.Undefined)
			{
				return false;
			}
			return ai.isInControl ||
			       (states.current == states.idle && states.idle.collideWithDome);

		}

		internal bool isVisible()
		{
			return states.current != states.hidden;
		}

		/// <summary>
		/// Cheats only apply to the registered player spirit while it is enabled and neither
		/// destroyed nor hidden.
		/// </summary>
		public bool handleCheat
		{
			get
			{
				if(Manager.main.playerSpirit != this){
					return false;
				}
				if(!enabled){
					return false;
				}
				if(states.current == states.destroyed || states.current == states.hidden){
					return false;
				}
				
				return true;
			}
		}

		/// <summary>
		/// Sets the tutorial flag even when the tutorial is not current; entering the tutorial
		/// state sets it back to true.
		/// </summary>
		public void reactToYap(bool _value)
		{
			states.seasonTutorial.reactToYap = _value;
		}
		
		
		/// <summary>
		/// Follows the measured horizontal velocity; zero counts as not facing right.
		/// </summary>
		bool IPlayerController.isFacingRight
		{
			get { return actualVelocity.x > 0; }
		}
		Vector2 IPlayerController.actualVelocity
		{
			get { return actualVelocity; }
		}
		StickOnShape IPlayerController.stick
		{
			get { return null; }
		}
	
	}
}
