/*
 * Runs one locust as a small state machine. A serialized StateList holds five states: idle,
 * hidden, around the ring, flock symbol and unfollow. Update ticks the current state, and the
 * explicit IEventListener handlers pass each event only to the state that handles it. States move
 * the locust through transform2D or the transform. Update then derives the real velocity from that
 * frame's position change and uses it to wobble and turn the animator root. Flock members form a
 * two-way chain through prevToTail and nextToHead, with a LocustLink drawn to the locust ahead. A
 * persistent archive records whether the locust was hidden and where it should reappear, and Start
 * reads it to pick the first state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Boomlagoon.Json;
using Swing.Perlin;
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class Locust : BaseMonoBehaviour,
		IEventListener<FollowPathEvent>,
		IEventListener<TeleportOnPathEvent>,
		IEventListener<FollowPlayerEvent>,
		IEventListener<ReachSlotEvent>,
		IEventListener<ReachSlotRequestEvent>,
		IEventListener<LocustRingMoveEvent>,
		IEventListener<LocustRingPlayNoteEvent>,
		IEventListener<LocustSymbolPointEvent>,
		IEventListener<LocustSymbolDissolveFlockEvent>,
		IEventListener<UnfollowEvent>,
		IEventListener<CancelAttachEvent>,
		IArchiveClient
	{
		#region archive

		/// <summary>
		/// Saved snapshot of the three restore flags. The "__type" key tags the JSON object so it
		/// can be recognised as this struct's data.
		/// </summary>
		public struct ArchiveData
		{
			public bool hidden;
			public bool restoreOnIdleOnGpeSpot;
			public bool restoreFlockSymbolNearPlayer;

			public JsonObject toJson()
			{
				return new JsonObject {
					{ "__type", "Locust_ArchiveData" },
					{ "hidden", hidden },
					{ "restoreOnIdleOnGpeSpot", restoreOnIdleOnGpeSpot },
					{ "restoreFlockSymbolNearPlayer", restoreFlockSymbolNearPlayer },
				};
			}

			/// <summary>
			/// Keys missing from the JSON leave their fields untouched, so data read into a default
			/// struct keeps false for any absent flag.
			/// </summary>
			public void fromJson( JsonObject _json )
			{
				JsonValue value;
				if( _json .TryGetValue( "hidden", out value ) )
					hidden = (bool)value;
				if( _json .TryGetValue( "restoreOnIdleOnGpeSpot", out value ) )
					restoreOnIdleOnGpeSpot = (bool)value;
				if( _json .TryGetValue( "restoreFlockSymbolNearPlayer", out value ) )
					restoreFlockSymbolNearPlayer = (bool)value;
			}

			public static implicit operator JsonValue( ArchiveData value )
			{
				return new JsonValue( value .toJson() );
			}

			/// <summary>
			/// Starts from default(ArchiveData), so a JSON object that lacks a key yields false for
			/// that flag.
			/// </summary>
			public static implicit operator ArchiveData( JsonValue value )
			{
				var data = default(ArchiveData);
				data .fromJson( value .Object );
				return data;
			}
		}

		/// <summary>
		/// Empty subclass that binds the generic persistent archive to ArchiveData for this locust.
		/// </summary>
		class Archive : PersistentArchive<ArchiveData>
		{
		}

		readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive { get { return archive; } }

		/// <summary>
		/// Copies the in-memory flags into the persistent record. hidden is stored as true when the
		/// caller forces it, otherwise only when the current state is the hidden state.
		/// </summary>
		void writeArchive(bool _forceHidden = false)
		{
			archive .persistent .hidden = _forceHidden || states.current == states .hidden;
			archive .persistent .restoreOnIdleOnGpeSpot = restoreOnIdleOnGpeSpot;
			archive .persistent .restoreFlockSymbolNearPlayer = restoreFlockSymbolNearPlayer;
		}

		/// <summary>
		/// With no persistent record, both restore flags come back false.
		/// </summary>
		void readArchive ()
		{
			restoreOnIdleOnGpeSpot = archive .hasPersistent && archive .persistent .restoreOnIdleOnGpeSpot;
			restoreFlockSymbolNearPlayer = archive .hasPersistent && archive .persistent .restoreFlockSymbolNearPlayer;
		}

		#endregion

		public enum Type
		{
			Foliage,
			Cave,
		}

		/// <summary>
		/// selectFirstState checks this evaluator first. A strict match starts the locust in the
		/// hidden state, which deactivates it.
		/// </summary>
		[FormerlySerializedAs("consumedProgressEvaluator")]
		[Tooltip("if set to a progress sheet, the locust will auto deactivate on start")]
		public QuestProgressEvaluator skipToConsumed;

		[Tooltip("the locust in cave will for example always be around a given area after a certain point in the game")]
		public QuestProgressEvaluator skipToIdleOnGpeSpot;

		public Type type;

		[Header ("slot")]
		public int locustRingSlotIndex;

		[Asset] public LocustLink linkPrefab;
		LocustLink link;

		public FeedbackPlayer feedbackPlayer;
		public LocustFeedbackBank bank;

		[Tooltip("If set to true, the link created between this locust and other will change visual depending season")]
		public bool linkUseSeason = true;

		private Vector2 prevPos;
		private Vector2 actualVelocity;
		private Vector2 actualVelocityDir;
		private float actualSpeed;

		/// <summary>
		/// Sets the flag and writes it at once. Passing false means hidden is recomputed from the
		/// current state rather than forced.
		/// </summary>
		internal void markAsRestoringOnGpeSpot () {
			restoreOnIdleOnGpeSpot = true;
			this .writeArchive(false);
		}

		/// <summary>
		/// Creates the link lazily, once, as a child of this locust. When seasons are not used, it
		/// is switched to Neutral straight after creation.
		/// </summary>
		void checkLinkInstance()
		{
			if( !link )
			{
				link = instantiate(linkPrefab, this.transform);
				if( !linkUseSeason )
					link .changeType(LocustSymbolLinkType.Neutral, false);
			}
		}

		public void attachTo( Locust _other )
		{
			checkLinkInstance();
			link .attach(this, _other);
		}

		/// <summary>
		/// True only when a link instance exists and its component is enabled.
		/// </summary>
		public bool linked {
			get {
				return link && link .enabled;
			}
		}

		/// <summary>
		/// Reads the animator transform, which carries the noise offset set in
		/// updateOffsetMoveAndRotation, not the locust's root position.
		/// </summary>
		public Vector2 attachPosition {
			get {
				return animParams .animator .transform .position2d();
			}
		}

		/// <summary>
		/// Written every frame by updateActualVelocity from the measured speed.
		/// </summary>
		bool isMoving { get; set; }

		/// <summary>
		/// Trigger hashes are computed once, so callers pass cached ints instead of strings.
		/// </summary>
		[Serializable]
		public class AnimParams
		{
			public static readonly int idle = Animator.StringToHash("idle");
			public static readonly int fly = Animator.StringToHash("fly");
			public Animator animator;

			public void setTrigger(int _hash)
			{
				animator .SetTrigger(_hash);
			}

			public void playState(int _hash)
			{
				animator .Play(_hash);
			}
		}

		public AnimParams animParams;

		/// <summary>
		/// The five state instances plus the current one. Switching goes through the current setter
		/// so exit and enter hooks run in pairs.
		/// </summary>
		[Serializable]
		protected class StateList
		{
			public StateIdle idle;
			public StateHidden hidden;
			public StateAroundCicada aroundCicada;
			public StateFlockSymbol flockSymbol;
			public StateUnfollowPlayer unfollowPlayer;

			[NotNull]
			State m_current;

			[NotNull]
			public State current {
				get { return m_current; }
				// Assigning the state that is already current does nothing. Otherwise the old
				// state exits, the timer resets, and then the new state enters, so onStateEnter
				// always sees a timer of zero. setFirstState must have run first, because the
				// setter calls onStateExit on the previous state.
				set {
					Swing.DebugExt.AssertException( value != null, "don't set currentState to null!" );
					if( m_current == value )
						return;
					m_current.onStateExit();
					currentStateTimer = 0.0f;
					m_current = value;
					m_current.onStateEnter();
				}
			}

			public float currentStateTimer { get; private set; }

			/// <summary>
			/// The timer advances after the state update, so timeInState reads 0 during the first
			/// update after a switch.
			/// </summary>
			internal void update(float _dt)
			{
				current.onStateUpdate(_dt);
				currentStateTimer += _dt;
			}

			/// <summary>
			/// Installs the initial state without an exit call or a timer reset. Start uses it
			/// because no previous state exists yet.
			/// </summary>
			public void setFirstState( [NotNull] State _state )
			{
				m_current = _state;
				m_current.onStateEnter();
			}
		}

		/// <summary>
		/// Base for all locust states. init must run before any hook, since every shortcut property
		/// reads through owner.
		/// </summary>
		[Serializable]
		protected abstract class State
		{
			public void init( Locust _owner )
			{
				owner = _owner;
			}

			protected Locust owner { get; private set; }

			public virtual void onStateEnter()
			{}

			public virtual void onStateExit()
			{}

			public virtual void onStateUpdate(float _dt)
			{}

			/// <summary>
			/// Drops the "State" prefix from the class name, so StateIdle reports "Idle".
			/// </summary>
			public string name { get { return GetType() .Name .removeStart( "State" ); } }

			protected GameObject gameObject { get { return owner.gameObject; } }
			protected PlayerController.Transform2D transform2D { get { return owner .transform2D; } }
			protected Transform transform3D { get { return owner .transform; } }
			protected StateList states { get { return owner.states; } }
			protected float timeInState { get { return owner.states .currentStateTimer; } }
			protected LocustLink link { get { return owner.link; } }
		}

		/// <summary>
		/// Idle covers both resting on a slot and scripted path movement. The scripted part is a
		/// nested MoveState machine advanced in onStateUpdate.
		/// </summary>
		[Serializable]
		protected class StateIdle : State
		{
			/// <summary>
			/// Static, so every locust shares it. It decides whether a locust joining the flock
			/// becomes the new head or is appended after the current last one.
			/// </summary>
			public static bool insertInFrontOfFlock = true;

			public bool rightToThePlayer;

			public float maxSpeed = 10.0f;
			public float speedSmoothness = 1.0f;

			public float minDistanceToPlayer = 3.0f;

			public float autoChangeSeasonDelay = 2.0f;

			public float reachingRingSpeed = 5.0f;

			/// <summary>
			/// Optional slot to occupy while idle. onStateEnter attaches to it, and onStateExit
			/// detaches and clears it.
			/// </summary>
			public struct Param
			{
				public GpeSlot slot;
				public bool instantOnSlot;
				public void reset()
				{
					slot = null;
					instantOnSlot = false;
				}
			}

			public Param param;

			/// <summary>
			/// Joins the flock. The first or last flock member is looked up before this locust
			/// enters the flock state, so the lookup cannot return itself. In front mode this
			/// locust becomes the head with the old head behind it, and the old head is then told
			/// to follow it. In back mode it becomes the tail behind the last one.
			/// </summary>
			internal void onEvent(FollowPlayerEvent _event)
			{
				if( states.current == states.unfollowPlayer )
					return;
				if( states.current == states.flockSymbol )
					return;
				owner.feedbackPlayer.play(owner.bank.react);
				if (insertInFrontOfFlock)
				{
					var firstLocustInFlockState = LocustManager.getFirstLocustInFlockState();
					owner .enterFlockSymbolState( firstLocustInFlockState, null );
					if( firstLocustInFlockState )
						firstLocustInFlockState .onNewFirstInFlock( owner );
				}
				else {
					var lastLocustInFlockState = LocustManager.getLastLocustInFlockState();
					owner .enterFlockSymbolState( null, lastLocustInFlockState );
				}
				// A cave locust that restores on its GPE spot re-sends the event once with
				// propagateMessage cleared, so a locust handling the re-sent copy does not send it
				// again.
				if( _event.propagateMessage && owner.type == Type.Cave && owner .restoreOnIdleOnGpeSpot ) {
					_event.propagateMessage = false;
					LocustManager.sendLocustEvent(_event);
				}
			}

			/// <summary>
			/// MoveInFrontOfPlayer and GoToEnd store the new path. Any other mode keeps the
			/// previously stored path. GoToEnd also puts the player AI into Wait while the locust
			/// travels to the path's end.
			/// </summary>
			public void onEvent(FollowPathEvent _event)
			{
				switch( _event.mode )
				{
					case FollowPathEvent.Mode.MoveInFrontOfPlayer:
						cinematicPath = _event.path;
						goToState(MoveState.ReachPathInFrontOfPlayer);
						break;
					case FollowPathEvent.Mode.GoToEnd:
						cinematicPath = _event.path;
						targetDistance = cinematicPath.ribbon.totalLength;
						goToState(MoveState.ReachTargetOnPath);
						PlayerController controller = Manager .main .player;
						controller.ai .beginControl(PlayerAI.Mode.Wait);
						break;
					default:
						goToState (MoveState.FollowPathInFrontOfPlayer);
						break;
				}
			}
			/// <summary>
			/// Needs a path from an earlier FollowPathEvent. The distance is clamped to the range 0
			/// to ribbon length before placing the locust.
			/// </summary>
			public void onEvent(TeleportOnPathEvent _event)
			{
				distance = _event.distance;
				distance = Mathf.Clamp(distance, 0.0f, cinematicPath.ribbon.totalLength);
				owner.transform2D.position = cinematicPath.getWorldPos2dAtDistance(distance);
			}

			/// <summary>
			/// WaitForLocustSlot has no update case, so the locust holds still until the ring
			/// answers with a ReachSlotEvent.
			/// </summary>
			public void onEvent(ReachSlotRequestEvent _event)
			{
				goToState (MoveState.WaitForLocustSlot);
				LocustManager.locustRing.requestStop(owner);
			}

			/// <summary>
			/// The slot distance is measured only when the sender is a LocustRing. The ring is kept
			/// for ReachLocustSlotOnPath, which reads ring.path every frame.
			/// </summary>
			public void onEvent(ReachSlotEvent _event)
			{
				targetDistance = cinematicPath.ribbon.totalLength;
				ring = _event.sender as LocustRing;
				if( ring != null )
				{
					var path = ring.path;
					var slot = ring.getSlot(owner.locustRingSlotIndex);
					slotDistance = path.getClosestDistance(slot.transform.position2d());
				}
				goToState(MoveState.ReachLocustSlotOnPath);
			}

			/// <summary>
			/// With instantOnSlot, the locust snaps onto the slot instead of being left where it
			/// was.
			/// </summary>
			public override void onStateEnter()
			{
				base.onStateEnter();
				if( param.slot != null ) {
					param.slot .attach( owner );
					if( param.instantOnSlot )
						owner.transform2D.position = param.slot.transform.position2d();
				}
				owner.feedbackPlayer.play(owner.bank.flyIdle);
			}

			/// <summary>
			/// Resetting param keeps a later idle entry from reusing this slot unless a caller sets
			/// it again.
			/// </summary>
			public override void onStateExit()
			{
				base.onStateExit();
				if( param.slot != null )
					param .slot .detach( owner );
				param.reset();
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				switch (moveState)
				{
					// Projects the locust onto the path and flies toward that point at a speed
					// easing up from zero. On arrival it switches to following the path ahead of
					// the player.
					case MoveState.ReachPathInFrontOfPlayer:
						speed = Math2d .interpolateTo( speed, targetSpeed, _dt, speedSmoothness );
						float distOnPath = cinematicPath.getClosestDistance(owner.transform.position);
						distance = distOnPath;
						Vector2 pos = cinematicPath .getWorldPos2dAtDistance( distOnPath );
						Vector2 ownerCurrentPos = owner .transform2D .position;
						if( Math2d .interpolateConstantTo( ownerCurrentPos, pos, _dt, speed, out ownerCurrentPos ) )
							goToState( MoveState .FollowPathInFrontOfPlayer );
						owner.transform2D.position = ownerCurrentPos;
						break;
					// Keeps the locust ahead of the player along the path. isBehind is true when
					// the player-to-locust vector points along the path direction, that is, when
					// the locust is ahead.
					case MoveState.FollowPathInFrontOfPlayer:
						var playerCtrl = Manager.main.player;
						if( playerCtrl.isInactive() )
							break;
						Vector2 playerPos = playerCtrl.transform2D.position;
						Vector2 ownerToPlayerVec = owner.transform2D.position - playerPos;
						Vector2 dir = cinematicPath.getWorldDir2dAtDistance(distance);
						bool isBehind = Vector2.Dot(ownerToPlayerVec, dir) > 0.0f;
						float ownerUntilEnd = cinematicPath .getClosestDistance( owner .transform .position );
						float playerUntilEnd = cinematicPath .getClosestDistance( playerPos );
						bool playerBehind = playerUntilEnd > ownerUntilEnd;

						// It moves at maxSpeed when horizontally within minDistanceToPlayer, when
						// not ahead, or when the player's path distance exceeds its own. Otherwise
						// it brakes to 0. For example, with a minimum of 3, a locust 5 units ahead
						// of a trailing player waits.
						if (Mathf.Abs(ownerToPlayerVec.x) < minDistanceToPlayer || !isBehind || playerBehind)
							targetSpeed = maxSpeed;
						else
							targetSpeed = 0.0f;

						speed = Math2d .interpolateTo( speed, targetSpeed, _dt, speedSmoothness );
						distance += speed * _dt;
						distance = Mathf.Clamp(distance, 0.0f, cinematicPath.ribbon.totalLength);
						owner.transform2D.position = cinematicPath.getWorldPos2dAtDistance(distance);
						break;
					// Advances toward targetDistance, clamped to the ribbon, and enters
					// MoveDoneOnPath once it is reached.
					case MoveState.ReachTargetOnPath:
						speed = Math2d .interpolateTo( speed, targetSpeed, _dt, speedSmoothness );

						if (distance < targetDistance)
						{
							distance += speed * _dt;
							distance = Mathf.Clamp(distance, 0.0f, cinematicPath.ribbon.totalLength);
							owner.transform2D.position = cinematicPath.getWorldPos2dAtDistance(distance);
						}
						else
							goToState(MoveState.MoveDoneOnPath);
						break;
					// The target uses the slot distance plus Time.time times the around-cicada
					// speed, wrapped on the closed ring length. This is the same formula
					// StateAroundCicada uses while Moving, so the locust lands where ring motion
					// would put its slot.
					case MoveState.ReachLocustSlotOnPath:
						targetSpeed = reachingRingSpeed;
						speed = Math2d .interpolateTo( speed, targetSpeed, _dt, speedSmoothness );
						var f = slotDistance + (Time.time * owner.states.aroundCicada.speed);
						f %= ring.path.ribbon.totalClosedLength;
						var target = (Vector3)ring.path.getWorldPos2dAtDistance(f);
						Vector3 v = target - owner.transform.position;
						Debug.DrawLine(owner.transform.position, owner.transform.position + target);
						// Within 0.1 units of the target, the locust stops steering, reports to
						// the ring and switches to hidden. That switch exits idle, detaching any
						// slot.
						if(v.sqrMagnitude > 0.1f * 0.1f)
							owner.transform.position += v.normalized * speed * _dt;
						else
						{
							goToState(MoveState.MoveDoneOnPath);
							LocustManager.locustRing.onLocustReachSlot(owner);
							owner.states.current = owner.states .hidden;
						}
						break;
				}
			}

			private CinematicPath cinematicPath;

			[Serializable]
			public enum MoveState
			{
				NotStarted,
				ReachPathInFrontOfPlayer,
				FollowPathInFrontOfPlayer,
				ReachTargetOnPath,
				ReachLocustSlotOnPath,
				MoveDoneOnPath,
				WaitForLocustSlot
			}

			private MoveState moveState;

			/// <summary>
			/// Re-entering the same move state is ignored. Every change resets targetSpeed to
			/// maxSpeed. Only ReachPathInFrontOfPlayer restarts from zero speed, and a cave locust
			/// heading for a ring slot is marked to restore on its GPE spot.
			/// </summary>
			private void goToState(MoveState _moveState)
			{
				if( _moveState == moveState )
					return;
				moveState = _moveState;
				targetSpeed = maxSpeed;
				switch( _moveState ) {
					case MoveState .ReachPathInFrontOfPlayer:
						speed = 0.0f;
						break;
					case MoveState .ReachLocustSlotOnPath:
						if( owner.type == Type.Cave )
							owner .markAsRestoringOnGpeSpot();
						break;
				}
				// Foliage locusts tell the ring when they start following the path or finish
				// moving.
				if( owner.type == Type.Foliage )
				{
					switch( _moveState ) {
						case MoveState .FollowPathInFrontOfPlayer:
						case MoveState .MoveDoneOnPath:
							LocustManager.locustRing.onLocustFollowPlayer(owner);
							break;
					}
				}
			}

			private float speed;
			private float targetSpeed;
			private float distance;
			private float targetDistance;

			private LocustRing ring;

			private float slotDistance;

			/// <summary>
			/// True only during the path-following phase, not while reaching the path or a target.
			/// </summary>
			internal bool isMovingAlongPathInfrontOfPlayer()
			{
				return moveState == MoveState.FollowPathInFrontOfPlayer;
			}
		}

		/// <summary>
		/// Moves the locust around the ring path on LocustRingMoveEvent. An inner
		/// Idle/Moving/Stopping machine controls whether it circles or settles on its slot.
		/// </summary>
		[Serializable]
		protected class StateAroundCicada : State
		{
			public float speed = 5.0f;

			private LocustRingMoveEvent moveEventData;

			private enum MoveState
			{
				Idle,
				Moving,
				Stopping,
			}

			private MoveState moveState;
			private float distanceOnPath;
			public float stopMovingDistanceLeft;

			private float slotDistance;

			/// <summary>
			/// The event is stored so that later updates and note plays use its ring. A repeated
			/// StartMoving or StopMoving is ignored while already in that phase, so distances are
			/// not recomputed mid-move.
			/// </summary>
			public void onEvent(LocustRingMoveEvent _data)
			{
				moveEventData = _data;
				switch( _data .state )
				{
					case LocustRingMoveEvent .State .EnterSlot:
						moveState = MoveState .Idle;
						break;
					case LocustRingMoveEvent .State .StartMoving:
						if( moveState != MoveState .Moving )
						{
							CinematicPath path = moveEventData.ring.path;
							LocustSlot mySlot = moveEventData .ring .getSlot(owner.locustRingSlotIndex);
							slotDistance = path .getClosestDistance( mySlot .transform .position2d() );
							distanceOnPath = moveEventData.ring.path.getClosestDistance(owner.transform2D.position);
							moveState = MoveState .Moving;
						}
						break;
					case LocustRingMoveEvent .State .StopMoving:
						if( moveState != MoveState .Stopping )
						{
							computeDistToSlot();
							moveState = MoveState .Stopping;
						}
						break;
				}
			}

			/// <summary>
			/// Measures the forward distance left to the slot around the closed ring. For example,
			/// with length 20, position 15 and slot 5: 20 - 15 + 5 = 10. With position 3 and slot
			/// 5, the first branch gives -2, and Abs turns it into 2.
			/// </summary>
			void computeDistToSlot()
			{
				CinematicPath path = moveEventData.ring.path;
				LocustSlot mySlot = moveEventData .ring .getSlot( owner.locustRingSlotIndex );
				slotDistance = path .getClosestDistance( mySlot .transform .position2d() );
				if( distanceOnPath < slotDistance )
					stopMovingDistanceLeft = distanceOnPath - slotDistance;
				else
					stopMovingDistanceLeft = path.ribbon.totalClosedLength - distanceOnPath + slotDistance;
				stopMovingDistanceLeft = Mathf.Abs(stopMovingDistanceLeft);
			}

			/// <summary>
			/// Notes play only while moving or stopping, never when settled in the slot.
			/// </summary>
			public void onEvent(LocustRingPlayNoteEvent _data)
			{
				if( moveState == MoveState.Idle )
					return;
				moveEventData.ring.playNote(owner.locustRingSlotIndex);
			}

			public override void onStateEnter()
			{
				base .onStateEnter();
				owner.feedbackPlayer.play(owner.bank.flyIdle);
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				switch (moveState)
				{
					// The position is an absolute function of global time rather than an
					// increment. Every locust on the ring at the same speed therefore keeps its
					// slot spacing.
					case MoveState.Moving:
						distanceOnPath = slotDistance + (Time.time * speed);
						distanceOnPath %= moveEventData.ring.path.ribbon.totalClosedLength;
						owner.transform2D.position = moveEventData.ring.path.getWorldPos2dAtDistance(distanceOnPath);
						break;
					// Advances by at most the remaining distance and snaps onto slotDistance when
					// nothing is left. For example, speed 5 and dt 0.02 give 0.1 per frame, so 10
					// units take 100 frames.
					case MoveState.Stopping:
						float distOffset = _dt * speed;
						if(distOffset > stopMovingDistanceLeft)
							distOffset = stopMovingDistanceLeft;
						stopMovingDistanceLeft -= distOffset;
						if(stopMovingDistanceLeft <= 0)
						{
							moveState = MoveState.Idle;
							distanceOnPath = slotDistance;
						} else
						{
							distanceOnPath += distOffset;
							distanceOnPath %= moveEventData.ring.path.ribbon.totalClosedLength;
						}
						owner.transform2D.position = moveEventData.ring.path.getWorldPos2dAtDistance(distanceOnPath);
						break;
				}
				// The link's visual is refreshed every frame while on the ring, following the
				// season unless linkUseSeason is off.
				if( link )
				{
					if(owner.linkUseSeason)
						link .goToSymbolStateChangeDependingSeason(false);
					else
						link .goToSymbolStateNeutral(false);
				}
			}

			/// <summary>
			/// True while Moving or Stopping.
			/// </summary>
			internal bool isMoving()
			{
				return moveState != MoveState.Idle;
			}
		}

		/// <summary>
		/// Hiding records the hidden flag, silences feedback and deactivates the whole GameObject.
		/// Update then stops running, and OnDisable unregisters the locust from the manager.
		/// </summary>
		[Serializable]
		protected class StateHidden : State
		{
			public override void onStateEnter()
			{
				base.onStateEnter();
				owner .writeArchive(true);
				if( owner.feedbackPlayer )
					owner.feedbackPlayer.stopAll(false);
				owner.setActive(false);
				if( owner .link )
					owner .link .setVisible( false, false );
			}
		}

		/// <summary>
		/// The trail is stopped before deactivation. OnEnable starts it again when the object is
		/// reactivated.
		/// </summary>
		private void setActive( bool _active )
		{
			if( !_active )
				feedbackPlayer .stop( bank .locustTrail, false );
			gameObject .SetActive( _active );
		}

		public PlayerController.Transform2D transform2D = new PlayerController.Transform2D();
		/// <summary>
		/// Scales the idle noise offset. It eases toward offsetMoveFactorTarget, which flock
		/// sub-states set to 0 or 1.
		/// </summary>
		private float offsetMoveFactor = 1.0f;
		private float offsetMoveFactorTarget = 1.0f;

		/// <summary>
		/// Noise wobble settings. Max values apply when still and min values when moving, blended
		/// by maxMinLerp.
		/// </summary>
		[Serializable]
		public class IdleOffset
		{
			public Vector2 initPos { get; set; }

			public Vector2 speedMin = new Vector2(1.0f, 0.0f);
			public Vector2 speedMax = new Vector2(1.0f, 1.5f);

			public Vector2 amplitudeMin = new Vector2(0.15f, 0.0f);
			public Vector2 amplitudeMax = new Vector2(0.1f, 0.2f);

			public float maxMinLerp { get; set; }
			public Vector2 time { get; set; }
			public Vector3 targetDir { get; set; }

			public float targetMaxMinLerp { get; set; }

			public float rotationSpeedMin = 2.0f;
			public float rotationSpeedMax = 5.0f;
		}

		/// <summary>
		/// transform2D is bound to the transform before the states are created, because states read
		/// it through their owner.
		/// </summary>
		private void init()
		{
			transform2D .init( this .transform );
			initStates();
		}

		[SerializeField]
		StateList states;

		[NonSerialized]
		State[] stateArray;

		/// <summary>
		/// Gives each of the five serialized states its owner. This must run before
		/// selectFirstState calls any enter hook.
		/// </summary>
		void initStates()
		{
			stateArray = new State[]{
				states .idle,
				states .hidden,
				states .aroundCicada,
				states .flockSymbol,
				states .unfollowPlayer,
			};
			foreach( var state in stateArray )
				state .init( this );
		}

		/// <summary>
		/// Priority: the consumed quest state gives hidden; the idle-spot quest state gives idle on
		/// a cave slot; a saved hidden flag gives hidden; a saved flock flag without the spot flag
		/// gives idle followed by an immediate rejoin of the flock; the spot flag alone gives idle
		/// on a slot; everything else gives plain idle.
		/// </summary>
		void selectFirstState()
		{
			readArchive();
			State firstState = states.idle;
			if( skipToConsumed .matchesCurrentSaveStrict )
				firstState = states.hidden;
			else if( skipToIdleOnGpeSpot .matchesCurrentSaveStrict ) {
				initIdlePositionSlot();
				firstState = states.idle;
			}
			else if( archive.hasPersistent ) {
				if( archive.persistent .hidden )
					firstState = states.hidden;
				else {
					if( restoreFlockSymbolNearPlayer && !restoreOnIdleOnGpeSpot ) {
						initNearPlayerPosition();
						firstState = states.idle;
						// The first state must be installed before the event, because joining the
						// flock switches states through the setter, which calls onStateExit on the
						// current state.
						states .setFirstState( firstState );
						states .idle .onEvent( new FollowPlayerEvent() );
						return;
					}
					else if( restoreOnIdleOnGpeSpot ) {
						initIdlePositionSlot();
						firstState = states.idle;
					}
				}
			}

			states .setFirstState( firstState );
		}

		/// <summary>
		/// Only cave locusts move, to the last checkpoint if one exists. Other types keep their
		/// scene position.
		/// </summary>
		void initNearPlayerPosition()
		{
			switch( type ) {
				case Type .Cave:
					var c = CheckpointManager .getLastCheckpoint();
					if( c )
						transform .position2d( c .position );
					break;
				default: return;
			}
		}

		/// <summary>
		/// A cave locust takes the first free cave slot and snaps onto it on entry. Other types get
		/// no slot.
		/// </summary>
		void initIdlePositionSlot()
		{
			if( type == Type.Cave )
			{
				markAsRestoringOnGpeSpot();
				states .idle .param .slot = GpeSlotManager .findFirstFreeSlot( GpeSlot .Category .CaveLocust );
				states .idle .param .instantOnSlot = true;
				return;
			}
			states .idle .param .slot = null;
		}

		public bool isInFlockSymbolState()
		{
			return states.current == states.flockSymbol;
		}

		bool restoreOnIdleOnGpeSpot { get; set; }
		bool restoreFlockSymbolNearPlayer { get; set; }

		/// <summary>
		/// Registration follows the enabled state, so deactivated (hidden) locusts drop out of
		/// LocustManager's lists.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			LocustManager.register( this );
			feedbackPlayer.play(bank.locustTrail);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			LocustManager.unregister( this );
		}

		/// <summary>
		/// The noise origin is captured after the first state is chosen, so it reflects any snap to
		/// a slot or checkpoint.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			init();
			selectFirstState();
			idleOffset .initPos = this .transform .position2d();
		}

		public IdleOffset idleOffset = new IdleOffset();

		/// <summary>
		/// Nothing advances while time is frozen. prevPos is taken before the state update, so the
		/// velocity measures only this frame's movement.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if( Manager.main.isTimeFrozen )
				return;
			float dt = Time.deltaTime;

			prevPos = transform.position;

			states.update(dt);
			updateActualVelocity(dt);
			updateOffsetMoveAndRotation(dt);
		}

		/// <summary>
		/// Above speed 1 the blend heads toward the min speed and amplitude. The noise is centred
		/// by subtracting 0.5 and doubling. For example, with amplitude x 0.1 and factor 1, a noise
		/// value of 0.75 gives an offset of 0.05.
		/// </summary>
		void updateOffsetMoveAndRotation(float _dt)
		{
			var root = animParams .animator .transform;
				idleOffset .targetMaxMinLerp = ( actualSpeed > 1.0f ) ? 1.0f : 0.0f;

				idleOffset.maxMinLerp = Math2d .interpolateTo( idleOffset.maxMinLerp, idleOffset.targetMaxMinLerp, _dt, 2.0f );

				var lerpedSpeed = Vector2.Lerp( idleOffset .speedMax, idleOffset .speedMin, idleOffset .maxMinLerp );
				var lerpedAmplitude = Vector2.Lerp( idleOffset .amplitudeMax, idleOffset .amplitudeMin, idleOffset .maxMinLerp );

				idleOffset.time += _dt * lerpedSpeed;

				offsetMoveFactor = Math2d .interpolateTo( offsetMoveFactor, offsetMoveFactorTarget, _dt, 2.0f );

				Vector2 computedPos = idleOffset.time + idleOffset .initPos;
				float nX = ( SimplexNoise .Generate( computedPos.x ) - 0.5f ) * 2.0f * lerpedAmplitude.x * offsetMoveFactor;
				float nY = ( SimplexNoise .Generate( computedPos.y ) - 0.5f ) * 2.0f * lerpedAmplitude.y * offsetMoveFactor;
				root .localPosition = new Vector2( nX, nY );

			// While accelerating, the locust faces its velocity. Otherwise it keeps facing the
			// velocity only above speed 2, and turns upright below that.
			if( actualSpeed > actualSpeedPrev )
				idleOffset .targetDir = actualVelocityDir;
			else
				idleOffset .targetDir = ( actualSpeed > 2.0f ) ? actualVelocityDir : Vector2.up;

			actualSpeedPrev = actualSpeed;

			Vector3 currentDir = root .up;

			// Turns at the max rate above speed 4. The slerp fraction is clamped so a long frame
			// cannot overshoot the target direction.
			float rotationSpeed = ( actualSpeed > 4.0f ) ? ( idleOffset .rotationSpeedMax ) : ( idleOffset .rotationSpeedMin );

			currentDir = (Vector2)Vector3 .Slerp( (Vector2)currentDir, (Vector2)idleOffset .targetDir, Mathf .Clamp01( _dt * rotationSpeed ) );

			root .up = currentDir;
		}

		private float actualSpeedPrev;

		/// <summary>
		/// Speeds at or below 0.001 count as stationary, and the direction is then zero.
		/// </summary>
		void updateActualVelocity(float _dt)
		{
			actualVelocity = computeActualVelocity(_dt);
			actualSpeed = actualVelocity.magnitude;
			isMoving = actualSpeed > 0.001f;
			actualVelocityDir = isMoving ? actualVelocity.normalized : Vector2.zero;
		}

		/// <summary>
		/// Velocity is the displacement since prevPos divided by the frame time.
		/// </summary>
		Vector2 computeActualVelocity(float _dt)
		{
			var currentPos = (Vector2)transform.position;
			var addedVelocity = currentPos - prevPos;
			return addedVelocity / _dt;
		}

		/// <summary>
		/// Each handler forwards only when the matching state is current, so events arriving in
		/// other states are dropped.
		/// </summary>
		void IEventListener<FollowPlayerEvent>.onEvent(FollowPlayerEvent _data)
		{
			if (states.current == states.idle)
				states.idle.onEvent(_data);
		}

		void IEventListener<FollowPathEvent>.onEvent(FollowPathEvent _data)
		{
			if (states.current == states.idle)
				states.idle.onEvent(_data);
		}

		void IEventListener<TeleportOnPathEvent>.onEvent(TeleportOnPathEvent _data)
		{
			if( states .current == states .idle )
				states .idle .onEvent( _data );
		}

		void IEventListener<ReachSlotRequestEvent>.onEvent(ReachSlotRequestEvent _data)
		{
			if (states.current == states.idle)
				states.idle.onEvent(_data);
		}

		void IEventListener<ReachSlotEvent>.onEvent(ReachSlotEvent _data)
		{
			if (states.current == states.idle)
				states.idle.onEvent(_data);
		}

		/// <summary>
		/// Unlike the other handlers, a ring move event forces the around-cicada state from any
		/// state before handling it.
		/// </summary>
		void IEventListener<LocustRingMoveEvent>.onEvent(LocustRingMoveEvent _data)
		{
			states.current = states.aroundCicada;
			states.aroundCicada.onEvent(_data);
		}

		void IEventListener<LocustRingPlayNoteEvent>.onEvent(LocustRingPlayNoteEvent _data)
		{
			if (states.current == states.aroundCicada)
				states.aroundCicada.onEvent(_data);
		}

		void IEventListener<LocustSymbolPointEvent>.onEvent(LocustSymbolPointEvent _data)
		{
			if (states.current == states.flockSymbol)
				states.flockSymbol.onEvent(_data);
		}

		void IEventListener<LocustSymbolDissolveFlockEvent>.onEvent(LocustSymbolDissolveFlockEvent _data)
		{
			if (states.current == states.flockSymbol)
				states.flockSymbol.onEvent(_data);
		}

		void IEventListener<UnfollowEvent>.onEvent(UnfollowEvent _data)
		{
			if (states.current == states.flockSymbol)
				states.flockSymbol.onEvent(_data);
		}

		void IEventListener<CancelAttachEvent>.onEvent(CancelAttachEvent _data)
		{
			if (states.current == states.flockSymbol)
				states.flockSymbol.onEvent(_data);
		}

		internal bool isMovingAroundCicada()
		{
			return states.current == states .aroundCicada && states .aroundCicada.isMoving();
		}

		/// <summary>
		/// Returns the stored remaining distance, which keeps its last value after the state has
		/// settled to Idle.
		/// </summary>
		internal float getDistLeftBeforeStop()
		{
			if( states.current == states .aroundCicada )
				return states .aroundCicada .stopMovingDistanceLeft;
			return 0.0f;
		}

		public float getAroundCircadaSpeed()
		{
			return states.aroundCicada.speed;
		}

		/// <summary>
		/// The tail is the flock member with no prevToTail. Outside the flock state this returns
		/// false.
		/// </summary>
		public bool isLastLocustInFlockState()
		{
			if( states.current != states .flockSymbol )
				return false;
			return states .flockSymbol .prevToTail == null;
		}

		/// <summary>
		/// The head is the flock member with no nextToHead.
		/// </summary>
		public bool isFirstLocustInFlockState()
		{
			if( states.current != states .flockSymbol )
				return false;
			return states .flockSymbol .nextToHead == null;
		}

		public Locust flockStatePrevToTail {
			get {
				if( states .current != states .flockSymbol )
					return null;
				var s = states .flockSymbol;
				return s .prevToTail;
			}
		}
		public Locust flockStateNextToHead {
			get {
				if( states.current != states .flockSymbol )
					return null;
				var s = states.flockSymbol;
				return s.nextToHead;
			}
		}

		public bool isMovingAlongPathInfrontOfPlayer()
		{
			return states.current == states.idle && states.idle.isMovingAlongPathInfrontOfPlayer();
		}

		#region api for easyDirector methods

		public bool isMovingInFlock()
		{
			return states .current == states .flockSymbol;
		}

		/// <summary>
		/// Overrides idle's follow-path tuning for this locust from director scripts.
		/// </summary>
		public void setMovingInFrontOfPlayerParam(float _minDist, float _speed)
		{
			states.idle.maxSpeed = _speed;
			states.idle.minDistanceToPlayer = _minDist;
		}

		public void setAllowCancelAttachOnDistance(bool _b)
		{
			states.flockSymbol.allowCancelAttachOnDistance = _b;
		}

		#endregion api for easyDirector

		internal void enterIdleState()
		{
			states.current = states.idle;
		}

		/// <summary>
		/// Ignored when already in the flock, so existing chain neighbours are never overwritten.
		/// The neighbours are set before the switch because onStateEnter reads them.
		/// </summary>
		internal void enterFlockSymbolState( Locust _prev, Locust _next )
		{
			if( states.current == states.flockSymbol )
				return;
			var s = states.flockSymbol;
			s .prevToTail = _prev;
			s .nextToHead = _next;
			states .current = states.flockSymbol;
		}

		internal void onNewFirstInFlock(Locust _newFirst)
		{
			if( states .current != states .flockSymbol )
				return;
			states .flockSymbol .onNewFirstInFlock( _newFirst );
		}

		internal void flockStateDebugOverPoint(LocustSymbolPoint _point, LocustSymbolLinkType _type)
		{
			if (states.current != states.flockSymbol)
				return;
			states.flockSymbol .debugOverPoint( _point, _type );
		}

		internal void resetFlockSymbolState()
		{
			if( states.current != states.flockSymbol )
				return;
			states.flockSymbol.resetFlockSymbolState();
		}

		/// <summary>
		/// Both locusts must be in the flock. Either one's link may connect the pair, and the
		/// result compares that link's type.
		/// </summary>
		internal static bool linkBetweenLocustMatch(Locust _locust1, Locust _locust2, LocustSymbolLinkType _linkType)
		{
			if( _locust1 .states .current != _locust1 .states .flockSymbol || _locust2 .states .current != _locust2 .states .flockSymbol )
				return false;

			LocustLink link = null;
			if( _locust1.link && _locust1.link.isLinking(_locust1, _locust2) )
				link = _locust1.link;
			else if( _locust2.link && _locust2.link.isLinking(_locust1, _locust2) )
				link = _locust2.link;

			if( !link )
				return false;

			return link.type == _linkType;
		}

		internal void followPlayerInSymbolFormation(LocustSymbolType _symbolType, Vector2 _offset)
		{
			if (states.current != states.flockSymbol)
				return;
			states.flockSymbol.followPlayerInSymbolFormation(_symbolType, _offset);
		}

		/// <summary>
		/// Flies the locust along a curved path to a GPE slot, then hands it to idle on that slot.
		/// param.slot must be set before entry.
		/// </summary>
		[Serializable]
		protected class StateUnfollowPlayer : State
		{
			public Param param;

			public FloatRange speed = new FloatRange(5.0f, 7.0f);

			private Bezier43 path;

			private float timeElapsed;
			private float time;

			/// <summary>
			/// The curve runs from the current position to the slot, with end directions rotated by
			/// a random integer. The duration comes from the distance and a speed picked in the
			/// speed range.
			/// </summary>
			public override void onStateEnter()
			{
				base.onStateEnter();
				owner.markAsRestoringOnGpeSpot();
				param .slot .attach(owner);
				Vector2 a = owner.transform.position2d();
				Vector2 b = param.slot.transform.position2d();
				Vector2 dir = (b - a);
				float length = dir.magnitude;
				dir /= length;
				Vector2 a0 = dir.rotate(UnityEngine.Random.Range(-2, 2));
				Vector2 a3 = dir.rotate(UnityEngine.Random.Range(-2, 2));

				timeElapsed = 0;
				time = Math2d.moveDuration(length, UnityEngine.Random.Range(speed.min, speed.max));
				path = Bezier43.fromPointsAnDir(a, a0, b, a3, 0.5f);

				// Foliage informs the ring. For a cave locust, every locust known to the manager
				// is marked to restore on its GPE spot.
				if( owner.type == Type.Foliage )
					LocustManager .locustRing .onLocustUnfollowPlayer( owner );
				else {
					List<Locust> l = LocustManager.allLocusts;
					foreach( Locust locust in l )
						locust .markAsRestoringOnGpeSpot();
				}
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);
				// done is tested before time advances, so the finishing frame still places the
				// locust at u = 1. For example, with time 1 and dt 0.4, updates run at 0, 0.4, 0.8
				// and 1.2, and the last one ends the flight.
				bool done = timeElapsed >= time;
				float u = MathfExt.smooth(Mathf.Clamp01(timeElapsed / time));
				owner.transform.position2d(path.getPos(u));
				timeElapsed += _dt;
				if (!done)
					return;

				if (owner.linked)
					owner.link.detach();

				//override default move state (on cave and foliage) to idle.
				states.idle.param.slot = param.slot;
				owner.states.current = states.idle;
			}

			public override void onStateExit()
			{
				base.onStateExit();
				param .slot .detach( owner );
				param.reset();
			}

			public struct Param
			{
				public GpeSlot slot;
				public void reset(){ slot = null; }
			}
		}

		/// <summary>
		/// Flock behaviour: the head follows the player, each follower chases the one ahead, and
		/// members can be drawn into symbol points or a formation around the player.
		/// </summary>
		[Serializable]
		protected class StateFlockSymbol : State
		{
			public float followSpeed = 2.0f;
			public float followTargetSpeedIncreaseSmooth = 1.2f;
			public float followTargetSpeedDecreaseSmooth = 2.0f;
			public float followDistance = 2.0f;
			public float followAltitude = 1.0f;

			[Tooltip("tell if we should remove a locust from a symbol point when the distance is getting too big")]
			public bool allowCancelAttachOnDistance = true;
			public float cancelAttachDistance = 40.0f;

			/// <summary>
			/// Chain neighbours: nextToHead points toward the head, prevToTail toward the tail.
			/// </summary>
			public Locust prevToTail { get; set; }
			public Locust nextToHead { get; set; }

			private MoveState moveState;

			[Serializable]
			private enum MoveState
			{
				Invalid,
				FollowPlayer, //for master of flock symbol
				FollowNextInChain, //for rest of the flock remaining symbol
				ReachSymbolPoint, //move to symbol point ( after releasing lure )
				OverSymbolPoint,
				InsideSymbolPoint,
				MoveInSymbolFormation, //move to symbol point offset
			}

			public bool isMovingInSymbolFormation()
			{
				return moveState == MoveState.MoveInSymbolFormation;
			}

			private LocustSymbolPoint symbolPoint;

			/// <summary>
			/// The head is the member with no nextToHead.
			/// </summary>
			private bool masterFlockLocust {
				get { return !nextToHead; }
			}

			private Vector2 symbolFormationOffset;

			/// <summary>
			/// Hiding zeroes the noise at once. Showing only raises the target, so the wobble eases
			/// back in.
			/// </summary>
			private void setAnimationRootVisible( bool _visible )
			{
				owner.animParams.animator.gameObject.SetActive( _visible );
				if( _visible )
					owner .offsetMoveFactorTarget = 1.0f;
				else {
					owner .offsetMoveFactor = 0.0f;
					owner .offsetMoveFactorTarget = 0.0f;
				}
			}

			/// <summary>
			/// Runs leave actions for the old sub-state, then enter actions for the new one.
			/// Leaving a point re-triggers fly and detaches, and leaving Inside also shows the
			/// model and restarts its sounds.
			/// </summary>
			private void goToState(MoveState _moveState)
			{
				if( _moveState == moveState ) //already in in state
					return;
				//on leave state
				var oldState = this.moveState;
				moveState = _moveState;
				switch( oldState )
				{
					case MoveState.OverSymbolPoint:
					case MoveState.InsideSymbolPoint:
						if( oldState == MoveState.InsideSymbolPoint ) {
							setAnimationRootVisible( true );
							owner.feedbackPlayer.play(owner.bank.locustTrail);
							owner.feedbackPlayer.play(owner.bank.flyIdle);
							owner.feedbackPlayer.play(owner.bank.exitSymboleStone);
						}
						//animation
						owner.animParams.setTrigger(AnimParams.fly);
						detachFromSymbolPoint();
						break;
				}

				//on Enter state
				switch ( moveState )
				{
					case MoveState .OverSymbolPoint:
					case MoveState .InsideSymbolPoint:
						symbolPoint .onLocustOver( owner );
						//animation
						owner.animParams.setTrigger(AnimParams.idle);
						if( moveState == MoveState.InsideSymbolPoint ) {
							owner.feedbackPlayer.stopAll(false);
							owner.feedbackPlayer.play(owner.bank.enterSymbolStone);
							setAnimationRootVisible( false );
						}
						// Only the tail asks the symbol to validate, once the whole chain has
						// reached points.
						if( !prevToTail )
							symbolPoint .symbol .checkValidSymbol(owner);
						break;
					case MoveState .ReachSymbolPoint:
						if( symbolPoint )
							symbolPoint .onLocustReach( owner );
						owner .offsetMoveFactorTarget = 0.0f;
						break;
					case MoveState .FollowPlayer:
					case MoveState.FollowNextInChain:
						owner.offsetMoveFactorTarget = 1.0f;
						detachFromSymbolPoint();
						break;
				}
			}

			private void detachFromSymbolPoint()
			{
				if( !symbolPoint )
					return;
				symbolPoint.onLocustLeave(owner);
				symbolPoint = null;
			}

			/// <summary>
			/// Defers the switch to the end of the frame, through a coroutine run on the owner.
			/// </summary>
			void goToStateEndOfFrame(MoveState _moveState)
			{
				owner.StartCoroutine(goToStateEndOfFrameCoroutine(_moveState));
			}

			IEnumerator goToStateEndOfFrameCoroutine(MoveState _moveState)
			{
				yield return new WaitForEndOfFrame();
				goToState(_moveState);
			}

			/// <summary>
			/// A cave locust records that it should rejoin the flock near the player after a
			/// reload.
			/// </summary>
			public override void onStateEnter()
			{
				base.onStateEnter();
				if( owner.type == Type.Cave ) {
					owner.restoreFlockSymbolNearPlayer = true;
					owner .writeArchive();
				}

				//check for c# issues when inserting in flock ( no item removed, so duplicate item in list )
				if( nextToHead && nextToHead .isInFlockSymbolState() && ( nextToHead .states .flockSymbol .prevToTail != owner ) )
					nextToHead .states .flockSymbol .prevToTail = owner;
				// Repairs the neighbours' back references so the chain stays consistent in both
				// directions after an insertion.
				if( prevToTail && prevToTail .isInFlockSymbolState() && ( prevToTail .states .flockSymbol .nextToHead != owner ) )
					prevToTail .states .flockSymbol .nextToHead = owner;

				checkAttachLink();
				goToState( masterFlockLocust ? MoveState.FollowPlayer : MoveState.FollowNextInChain );
				owner.feedbackPlayer.play(owner.bank.flyIdle);
				if( owner.type == Type.Foliage )
					LocustManager .locustRing .onLocustFollowPlayer(owner);
			}

			/// <summary>
			/// Switching to Invalid runs the leave actions, so any symbol point is released on
			/// exit.
			/// </summary>
			public override void onStateExit()
			{
				base.onStateExit();
				goToState( MoveState.Invalid );
			}

			/// <summary>
			/// The head has no link. Each follower ties its link to the locust ahead of it.
			/// </summary>
			private void checkAttachLink()
			{
				if( masterFlockLocust )
					return;
				owner .checkLinkInstance();
				link .attach(owner, nextToHead);
				if( owner.linkUseSeason )
					link .goToSymbolStateChangeDependingSeason(false);
				else
					link .goToSymbolStateNeutral(false);
			}

			public override void onStateUpdate(float _dt)
			{
				base.onStateUpdate(_dt);

				switch( moveState )
				{
					case MoveState.FollowNextInChain:
						var nextToHeadPos = nextToHead.transform2D.position;
						followTarget( nextToHeadPos, _dt );
						break;
					case MoveState.FollowPlayer:
						var playerCtrl = Manager.main.player;
						// Returning here also skips updateLinkType for this frame.
						if( playerCtrl.isInactive() )
							return;
						Vector2 targetPos = playerCtrl .transform2D.position + Vector2.up * followAltitude;
						followTarget( targetPos, _dt );
						break;
					case MoveState.OverSymbolPoint:
					case MoveState.InsideSymbolPoint:
						// A member whose tail is farther than cancelAttachDistance (40 by default)
						// releases its point, and the whole chain returns to following.
						if( allowCancelAttachOnDistance && prevToTail ) {
							float dist = Vector2 .Distance( prevToTail.transform2D.position, owner .transform2D .position );
							if( dist > cancelAttachDistance )
								cancelPointAttract();
						}
						if( moveState == MoveState.InsideSymbolPoint )
							owner .transform .position2d( symbolPoint.attractPosition );
						break;
					case MoveState.ReachSymbolPoint:
						Vector2 targetSymPos = symbolPoint.attractPosition;
						Vector2 ownerPos = owner.transform2D.position;
						// Approaches the point at 1.5 times followSpeed and counts as arrived
						// within 0.15 units.
						ownerPos = Math2d .interpolateTo( ownerPos, targetSymPos, _dt, followSpeed * 1.5f );
						owner.transform2D.position = ownerPos;
						if( ownerPos.approx( targetSymPos, 0.15f ) )
							goToState( MoveState.InsideSymbolPoint );
						break;
					case MoveState.MoveInSymbolFormation:
						// The formation target is the player plus altitude plus this locust's
						// offset. Within 0.75 units, the locust and its neighbours in formation
						// return to normal following.
						var mainLocustPos = Manager.main .player .transform2D.position + Vector2.up * followAltitude + symbolFormationOffset;
						var currentLocustPos = owner .transform2D .position;
						var distVec = mainLocustPos - currentLocustPos;
						if( distVec.sqrMagnitude <= ( 0.75f * 0.75f ) )
							resetFlockSymbolState();
						else {
							currentLocustPos = Math2d .interpolateTo( currentLocustPos, mainLocustPos, _dt, followSpeed);
							owner.transform2D.position = currentLocustPos;
						}
						break;
				}

				updateLinkType();
			}

			float currentFollowSpeed;
			private const bool goInside = true;

			/// <summary>
			/// Chases only beyond followDistance, and brakes to zero inside it. Acceleration and
			/// braking use different smoothing, so speeding up and slowing down feel different. For
			/// example, with followDistance 2, a target 3 units away gives a target speed of
			/// followSpeed.
			/// </summary>
			private void followTarget(Vector2 _followPos, float _dt)
			{
				Vector2 tail2DPos = owner.transform2D.position;
				float dist = Vector2.Distance(_followPos, tail2DPos);
				float followSpeedTarget = (dist > followDistance) ? followSpeed : 0.0f;

				float smooth = ( currentFollowSpeed < followSpeedTarget ) ? followTargetSpeedIncreaseSmooth : followTargetSpeedDecreaseSmooth;
				currentFollowSpeed = Math2d.interpolateTo(currentFollowSpeed, followSpeedTarget, _dt, smooth);
				tail2DPos = Math2d.interpolateTo(tail2DPos, _followPos, _dt, currentFollowSpeed);
				owner.transform2D.position = tail2DPos;
			}

			/// <summary>
			/// The link follows the season, or stays neutral, only while freely following. During
			/// symbol and formation moves it is held static.
			/// </summary>
			private void updateLinkType()
			{
				if( !link )
					return;
				if( canChangeSeasonLink() )
				{
					if( owner.linkUseSeason)
						link .goToSymbolStateChangeDependingSeason(false);
					else
						link.goToSymbolStateNeutral(false);
				}
				else
					link .goToSymbolStateStatic(false);
			}

			private bool canChangeSeasonLink()
			{
				switch (moveState)
				{
					case MoveState.ReachSymbolPoint:
					case MoveState.OverSymbolPoint:
					case MoveState.InsideSymbolPoint:
					case MoveState.MoveInSymbolFormation:
						return false;
					default:
						return true;
				}
			}

			internal void onEvent(LocustSymbolPointEvent _data)
			{
				switch( _data.state )
				{
					case LocustSymbolPointEvent.State.CancelAttractLocustInFlock:
						cancelPointAttract();
						break;
					// Only the head, while following the player, can take a free point. Its
					// follower is switched to FollowPlayer at the end of the frame, so it becomes
					// the leader for the next point.
					case LocustSymbolPointEvent.State.AttractLocustInFlock:
						if( moveState != MoveState.FollowPlayer )
							break;
						LocustSymbolPoint point = (LocustSymbolPoint)_data.sender;

						if( point.locust )
							break;
						symbolPoint = point;

						goToState(MoveState.ReachSymbolPoint);

						//forward attract to follower if exist
						if( prevToTail )
							prevToTail .states .flockSymbol .goToStateEndOfFrame( MoveState .FollowPlayer );
						break;
				}
			}

			/// <summary>
			/// Only acts while the locust is reaching or on a point. The head goes back to
			/// following the player, and every member toward the tail goes back to chasing the one
			/// ahead.
			/// </summary>
			private void cancelPointAttract()
			{
				if (moveState != MoveState.ReachSymbolPoint && moveState != MoveState.OverSymbolPoint && moveState != MoveState.InsideSymbolPoint)
					return;
				goToState(MoveState.FollowPlayer);
				var tail = prevToTail;
				while (tail)
				{
					var s = tail.states.flockSymbol;
					s .goToState( MoveState.FollowNextInChain );
					tail = s .prevToTail;
				}
			}

			/// <summary>
			/// Places the locust directly inside a point, setting the link type immediately.
			/// </summary>
			public void debugOverPoint(LocustSymbolPoint _point, LocustSymbolLinkType _type)
			{
				symbolPoint = _point;
				owner.transform2D.position = _point.transform.position2d();
				if( link )
					link .changeType( _type, true );
				goToState( MoveState .InsideSymbolPoint );
			}

			/// <summary>
			/// Spreads outward only to neighbours still in formation. Each one leaves formation
			/// before spreading further, so the recursion ends.
			/// </summary>
			internal void resetFlockSymbolState()
			{
				goToState(nextToHead ? MoveState.FollowNextInChain : MoveState.FollowPlayer);

				if( nextToHead && nextToHead.isInFlockSymbolState() && nextToHead.states.flockSymbol.isMovingInSymbolFormation() )
					nextToHead.resetFlockSymbolState();
				if (prevToTail && prevToTail.isInFlockSymbolState() && prevToTail.states.flockSymbol.isMovingInSymbolFormation())
					prevToTail.resetFlockSymbolState();
			}

			internal void followPlayerInSymbolFormation(LocustSymbolType _symbolType, Vector2 _offset)
			{
				symbolFormationOffset = _offset;
				goToState(MoveState.MoveInSymbolFormation);
			}

			/// <summary>
			/// Hiding is delayed to the end of the frame through a coroutine on the owner.
			/// </summary>
			internal void onEvent(LocustSymbolDissolveFlockEvent _data)
			{
				owner.StartCoroutine(hideEndOfFrame());
			}

			IEnumerator hideEndOfFrame()
			{
				yield return new WaitForEndOfFrame();
				states.current = states.hidden;
			}

			/// <summary>
			/// Only the head reacts, walking the chain toward the tail and sending each member to a
			/// free slot of its type. prev is read before the switch because flockStatePrevToTail
			/// returns null once a locust leaves the flock state.
			/// </summary>
			internal void onEvent(UnfollowEvent _data)
			{
				if( !masterFlockLocust )
					return;
				//required to avoid misscheck of list during while here
				var l = owner;
				var slotCat = ( l.type == Type.Cave ) ? GpeSlot .Category .CaveLocust : GpeSlot .Category .FoliageLocust;
				while (l != null)
				{
					GpeSlot s = GpeSlotManager .findFirstFreeSlot( slotCat );
					Locust prev = l.flockStatePrevToTail;
					l.states.unfollowPlayer.param.slot = s;
					l.states.current = l.states.unfollowPlayer;
					l = prev;
				}
			}

			internal void onEvent(CancelAttachEvent _data )
			{
				cancelPointAttract();
			}

			/// <summary>
			/// Only acts while following the player. The old head becomes a follower of the new
			/// first locust and links to it.
			/// </summary>
			internal void onNewFirstInFlock(Locust _newFirst)
			{
				if( moveState != MoveState .FollowPlayer )
					return;
				nextToHead = _newFirst;
				checkAttachLink();
				goToState( MoveState .FollowNextInChain );
			}
		}
	}
}
