/*
 * Moves a pine between three modes: standing at a ground anchor, hovering at one end of a
 * cinematic path, or shuttling back and forth along the path. Start picks the mode from the saved
 * archive, then the skip-to-fly evaluator, and falls back to grounded. While in the Yap-activation
 * season, the activation interface switches the pine to shuttling. Each Update runs updateState,
 * which advances a normalized cursor along the path and bobs the trunk. When a linked neighbour
 * pine carries something on its branches, the pine stops its own shuttle and mirrors that
 * neighbour's cursor.
 */
using UnityEngine;
using Swing.Geometry;
using System;
using ZaltaTia;
using Swing;

namespace ZaltaTia.Seasons {
	public abstract class FlyingPine : BaseMonoBehaviour, IActivableGpe, IArchiveClient {



		//////////////////////////
		// INTERNAL
		/////////////////////////
		public enum FlyState {
			Invalid,
			Begin,
			End,
			PauseBegin,
			PauseEnd,
		}
		public enum MoveState {
			Invalid,
			Grounded,
			Floating,
			FlyingPingPong,
		}
		
		//////////////////////////
		// ARCHIVE
		/////////////////////////
		private class Archive : PersistentArchive<bool> {}
		/// <summary>
		/// Holds one persistent flag that Start reads back to resume shuttling.
		/// </summary>
		readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive {get{return archive;}}
		/// <summary>
		/// Only called when entering FlyingPingPong, so the value it stores there is true.
		/// </summary>
		private void writeArchive() {
			archive.persistent = moveState == MoveState.FlyingPingPong;
		}

		//////////////////////////
		// INSPEKTOR
		/////////////////////////
		public float speed = 5f;
		public CinematicPath path;
		/// <summary>
		/// Fraction of the path from 0 to 1; distanceFromCursor turns it into a distance along the
		/// ribbon.
		/// </summary>
		private float cursorOnPath = 0f;
		/// <summary>
		/// Path fraction per second that makes the pine travel at speed world units per second.
		/// </summary>
		private float cursorSpeed = 0f;
		
		/// <summary>
		/// initFloattingState uses this state, and it also picks which end of the path the pine
		/// starts at: 0 for Begin, 1 for anything else.
		/// </summary>
		public FlyState flyStartState = FlyState.Begin;
		
		[Space]
		public Season seasonGoToEnd;
		
		public FlyingPine syncingFlyingPinePrev;
		public FlyingPine syncingFlyingPineNext;
		/// <summary>
		/// Bounds of the rate used when easing toward a neighbour's mirrored cursor.
		/// </summary>
		public FloatRange syncSpeedRange = new FloatRange(1f, 2f);
		private PineBranch[] branches;

		public QuestProgressEvaluator skipToFly;
		
		public Transform groundedRoot;

		[Header ("flying oscillation")]
		public float oscilationSpeedMult = 0.5f;
		public float oscilationSizeMult = 1.5f;
		
		//////////////////////////
		// LOGIC
		/////////////////////////
		
		FlyState flyState = FlyState.Invalid;
		/// <summary>
		/// Reset only when the fly state actually changes; updateState uses it to time the pauses
		/// at each end.
		/// </summary>
		float timeInFlyState = 0f;

		[Space]
		[Header ("internal")]
		public PineSymbol symbol;

		public GpeActivatorReceiver receiver;
		
		public Transform trunkRoot; //where the first branch will be attached
		public Animator animator;
		
		public FeedbackPlayer feedbackPlayer;
		public PineFeedbackBank bank;
		
		[Tooltip ("Soundscape(s) using that specific controller to trigger when a flying pine move")]
		public FeedbackController soundscapeControllerOnFlyMove;
		
		MoveState moveState = MoveState.Invalid;
		
		/// <summary>
		/// Set when an activation is granted and cleared on activation or cancel, so a second query
		/// in between is discarded.
		/// </summary>
		bool waitingActivation = false;
		
		/// <summary>
		/// False before Start has gathered the branches, and false whenever the pine is not
		/// shuttling; otherwise true if any branch reports something on it.
		/// </summary>
		public bool isMovingWithPlayer() {
			if (moveState != MoveState.FlyingPingPong) return false;
			if (Swing.ArrayExtensions.isNullOrEmpty(branches)) return false;
			for (int i = 0; i < branches.Length; i++) {
				var branch = branches [i];
				if (branch.hasSomethingOn ()) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Example: cursor 0.5 on a ribbon 20 units long gives distance 10.
		/// </summary>
		float distanceFromCursor(float _cursor) {
			return _cursor * path.ribbon.totalLength;
		}
		
		/// <summary>
		/// Re-entering the current state is a no-op, so the pause timer keeps running.
		/// </summary>
		void goToFlyState(FlyState _flyState) {
			if (flyState == _flyState) return;
			flyState = _flyState;
			timeInFlyState = 0f;
		}
		
		/// <summary>
		/// Exit work for the old mode runs before entry work for the new one. _force re-runs entry
		/// even when the mode is unchanged, which Start and the cinematic hooks rely on.
		/// </summary>
		void goToMoveState(MoveState _moveState, bool _force = false) {
			if (!_force && moveState == _moveState) {return;}
			var prevMoveState = moveState;
			moveState = _moveState;
			
			switch (prevMoveState) {
			case MoveState.FlyingPingPong:
				feedbackPlayer.stop (bank.flyingTrail, false);
				symbolVisible (false);
				break;
			}
			switch (moveState) {
			case MoveState.Floating:
				initFloattingState ();
				symbol.changeSymbol (seasonGoToEnd);
				symbolVisible (true);
				break;
			case MoveState.FlyingPingPong:
				initFloattingState ();
				symbolVisible (false);
				//write push on archive
				writeArchive ();
				// Forced entries, such as restoring from the archive, do not trigger the
				// soundscape.
				if (!_force && soundscapeControllerOnFlyMove) {
					Manager.audio.triggerSoundscapeWithController (soundscapeControllerOnFlyMove);
				}
				feedbackPlayer.play (bank.flyingTrail);
				break;
			case MoveState.Grounded:
				// A pine with no ground anchor is treated as floating, and _force is passed along.
				if (!groundedRoot) {
					goToMoveState (MoveState.Floating, _force);
					return;
				}
				transform.position2d (groundedRoot.position.xy ());
				symbol.changeSymbol (seasonGoToEnd);
				symbolVisible (false);
				trunkRoot.localPosition = Vector3.zero;
				animator.enabled = true;
				break;
			}
		}
		void symbolVisible(bool _visible) {
			if (!symbol) {return;}
			if (_visible) {
				symbol.show();
			} else {
				symbol.hide ();
			}
		}
		
		//////////////////////////////////////////////////////////
		//flying state
		/////////////////////////////////////////////////////////
		
		void initFloattingState() {
			goToFlyState (flyStartState);
			// Example: speed 5 on a 20-unit path gives 0.25 per second, so one full crossing takes
			// 4 seconds. A zero-length path uses 1.
			cursorSpeed = path.ribbon.totalLength > 0f ? speed / path.ribbon.totalLength : 1f; 
			cursorOnPath = flyState == FlyState.Begin ? 0 : 1;
			transform.position2d (path.getWorldPos2dAtDistance (distanceFromCursor(cursorOnPath)));
			trunkRoot.localPosition = Vector3.zero;
			animator.enabled = false;
		}
		
		void updateState(float _dt) {
			switch (moveState) {
			case MoveState.FlyingPingPong:
				// A successful sync replaces this frame's own shuttle step, but the oscillation
				// still runs.
				if (!syncWithOtherPines()) {
					switch (flyState) {
					case FlyState.Begin:
					case FlyState.End:
						var fromBeginToEnd = flyState == FlyState.Begin;
						// Begin moves the cursor toward 0 and End moves it toward 1. Overshooting
						// either bound clamps the cursor to that end and starts the matching
						// pause.
						var dir = fromBeginToEnd ? -1 : 1;
						cursorOnPath += dir * cursorSpeed * Time.deltaTime;
						if (cursorOnPath < 0f || cursorOnPath > 1f) {
							cursorOnPath = fromBeginToEnd ? 0 : 1;
							goToFlyState (fromBeginToEnd ? FlyState.PauseBegin : FlyState.PauseEnd);
						}
						// The smoothed value is used only for placement; cursorOnPath itself keeps
						// changing linearly.
						var cursor = cursorOnPath.smooth ();
						transform.position2d (path.getWorldPos2dAtDistance (distanceFromCursor(cursor)));
						break;
					case FlyState.PauseBegin:
					case FlyState.PauseEnd:
						// Each end pause lasts just over one second, after which the direction
						// flips.
						if (timeInFlyState > 1f) {
							goToFlyState (flyState == FlyState.PauseBegin ? FlyState.End : FlyState.Begin);
						}
						break;
					}
				}
				updateFloattingOffset ();
				break;
			case MoveState.Floating:
				updateFloattingOffset ();
				break;
			}
			timeInFlyState += _dt;
		}
		
		bool syncWithOtherPines() {
			// The previous neighbour is checked first; the next neighbour is consulted only when
			// the previous one isn't carrying anything.
			if (syncWithOtherPine (syncingFlyingPinePrev)) return true;
			if (syncWithOtherPine (syncingFlyingPineNext)) return true;
			return false;
		}
		
		bool syncWithOtherPine(FlyingPine _syncPine) {
			if (!_syncPine || !_syncPine.isMovingWithPlayer ()) return false;
			switch (_syncPine.flyState) {
			case FlyState.Begin:
			case FlyState.PauseBegin:
				goToFlyState (FlyState.End);
				break;
			case FlyState.End:
			case FlyState.PauseEnd:
				goToFlyState (FlyState.Begin);
				break;
			}
			
			// The neighbour's cursor is mirrored, so the two pines sit at opposite fractions.
			// Example: neighbour at 0.3 and this pine at 0.9 gives a target of 0.7 and a lerp
			// factor of 1 - 0.2 = 0.8.
			var cursorOfOtherPine = 1f - _syncPine.cursorOnPath;
			var speed = syncSpeedRange.lerp(1f - Mathf.Abs(cursorOfOtherPine - cursorOnPath));
			cursorOnPath = cursorOnPath.interpolateTo (cursorOfOtherPine, Time.deltaTime, speed);
			
			var cursor = cursorOnPath.smooth ();
			transform.position2d (path.getWorldPos2dAtDistance (distanceFromCursor(cursor)));
			return true;
		}
		
		void updateFloattingOffset() {
			// Uses real time, so the bob ignores time scale. With the defaults (0.5, 1.5) the
			// trunk swings between -1.5 and +1.5 local Y over about 12.6 seconds.
			trunkRoot.localPositionY(Mathf.Sin(Time.realtimeSinceStartup* oscilationSpeedMult) * oscilationSizeMult);
		}
		
		//////////////////////////
		// UNITY MESSAGES
		/////////////////////////
		

		
		private void register() {
			PineManager.register (this);
		}
		private void unregister() {
			PineManager.unregister (this);
		}
		protected override void OnEnable(){
			base.OnEnable ();
			register ();
		}
		protected override void OnDisable(){
			base.OnDisable ();
			unregister ();
		}
		protected override void Start () {
			base.Start ();
			branches = GetComponentsInChildren<PineBranch>();
			// Forced so that each mode's entry setup runs even though the move state starts as
			// Invalid.
			if (archive.hasPersistent && archive.persistent) {
				goToMoveState(MoveState.FlyingPingPong, true);
			} else if (skipToFly.matchesCurrentSaveStrict) {
				goToMoveState (MoveState.Floating, true);
			} else {
				goToMoveState (MoveState.Grounded, true);
			}
		}
		protected override void Update () {
			base.Update ();
			updateState (Time.deltaTime);
		}
		
		
		//////////////////////////
		// STATE MANAGEMENT
		/////////////////////////
		
		ActivableGpeQueryResult IActivableGpe.queryActivation () {
			// Discarded while an activation is already pending or the pine is already shuttling.
			if (waitingActivation) {return ActivableGpeQueryResult.Discard;}
			if (moveState == MoveState.FlyingPingPong) {return ActivableGpeQueryResult.Discard; }
			
			var season = Manager.seasons.season;
			var isHumanActivation = false;
			isHumanActivation = season == seasonGoToEnd;
			if (!isHumanActivation) {return ActivableGpeQueryResult.Discard;}
			
			// The flag blocks further queries until onActivation or shouldCancelActivation clears
			// it.
			waitingActivation = true;
			return ActivableGpeQueryResult.YapActivation;
		}
		void IActivableGpe.onActivation (GpeActivator _activator, Action _activationDoneCallback) {
			waitingActivation = false;
			goToMoveState (MoveState.FlyingPingPong);
			// Entering FlyingPingPong resets the fly state to flyStartState, and this line then
			// flips it so the pine heads away from the end it was placed at.
			goToFlyState (flyState == FlyState.Begin ? FlyState.End : FlyState.Begin);
			_activationDoneCallback.Invoke ();
		}
		bool IActivableGpe.shouldCancelActivation(GpeActivator _activator) {
			var season = Manager.seasons.season;
			// A pending Yap activation is cancelled, and the flag released, once the season no
			// longer matches seasonGoToEnd.
			if (_activator.activationType == GpeActivator.ActivationType.Yap) {
				if (season != seasonGoToEnd) {
					waitingActivation = false;
					return true;
				}
			}
			return false;
		}
		
		
		//////////////////////////
		// CINEMATIC COMPONENT
		/////////////////////////
		public void CS_startGrounded() {
			goToMoveState (MoveState.Grounded, true);
		}
		public void CS_startFlying() {
			goToMoveState (MoveState.Floating, true);
		}
		public void CS_showSymbol() {
			symbol.show ();
		}
	}
}
