/*
 * Runs the nightmare hub. It sets up which fear, entrance, blockers and platforms are in play for
 * the current session, and plays the sequence that grabs the fear and returns the player to the
 * hub. The session index is the count of completed BranchNightmare quests, used both for setup and
 * to pick the per-session cutscenes. The branch the player came from is kept in a persistent
 * archive. restoreSeason is captured only by makePlayerEntranceSequence and is reapplied by the
 * grab sequence.
 */
using Swing;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ZaltaTia.Seasons {
	public abstract class NightmareHubGameplayArea : BaseMonoBehaviour, IArchiveClient {
		public enum Event {
			GrabFearDirectlyInHub,
			TurnPlayerIntoSpiritToGrabSphere
		}
		
		[Serializable]
		public struct SessionInfo {
			public SpiritFear fear;
			[Tooltip("The travels used by the player to enter the area. One travel each time")]
			public WindStoneTravel travelEntrance;
			public Transform[] fearPositions;
			public SpiritEater[] instantBlockers;
			public SpiritEater[] blockers;
			public Transform[] visiblePlatorms;
		}

		class Archive : PersistentArchive<BranchId> { }

		[Tooltip("The info about a session. One info for each entrance")]
		[SerializeField][Header("internal")]
		private SessionInfo[] sessionInfos;
		
		[Interface(typeof(ICutscene), ObjectRefType.SceneObject)]
		public MonoBehaviour[] cutscenesGrabFear;
		
		[Interface(typeof(ICutscene), ObjectRefType.SceneObject)]
		public MonoBehaviour[] cutscenesExitNightmare;
		
		[Tooltip("the invisible collision used when the grab cutscene occurs, to avoid the player from jumping into a pit")]
		public CarpetCollider invisibleCollision;

		/// <summary>
		/// Persists the branch the player came from. readArchive returns BranchId.E when nothing
		/// was stored, and E also means unset for fromBranchId.
		/// </summary>
		readonly Archive archive = new Archive();
		bool sequenceInProgress;
		BranchId fromBranchId = BranchId.E;
		Season restoreSeason;
		
		BaseArchive IArchiveClient.archive { get { return this.archive; } }
		
		void writeArchive( BranchId _branchId ) {
			archive.persistent = _branchId;
		}
		
		BranchId readArchive() {
			return archive.hasPersistent ? archive.persistent : BranchId.E;
		}
		
		void enableInvisibleCollision( bool _enable ) {
			if( !invisibleCollision ) { return; }
			invisibleCollision.enabled = _enable;
		}
		
		int nightmareDoneCount { get { return GameSave.current.countCompleted(Quest.BranchNightmare, 0); } }
		
		public WindStoneTravel getEntrance() {
			int index = this.nightmareDoneCount;
			return sessionInfos[index].travelEntrance;
		}

		protected override void Start() {
			base.dummy_Start();
			
			BranchId branchId = readArchive();
			// A fromBranchId that was already set is kept; the archived branch is used only while
			// it is still E.
			if( branchId != BranchId.E && fromBranchId == BranchId.E ) {
				fromBranchId = branchId;
			}
			
			if( GameSave.current.lastRegion == RegionId.E2 ) {
				// this occurs when leaving a nightmare sphere and going back to the hub.
				// we must make sure the player appears in the correct location at that moment.
				makePlayerEntranceSequence( branchId );
			}
		}
		
		protected override void OnEnable() {
			base.dummy_OnEnable();
			// Registers itself as the hub on the gameplay manager while enabled; OnDisable clears
			// that reference.
			Manager.gameplay.nightmareHub = this;
			
			// just in case, it should be hidden anyway
			enableInvisibleCollision( false );
		}
		
		protected override void OnDisable() {
			base.dummy_OnDisable();
			Manager.gameplay.nightmareHub = null;
		}
		
		public void onEvent( Event _eventType ) {
			// Events are ignored while a grab sequence runs, so the sequence cannot start twice.
			// Only GrabFearDirectlyInHub starts one.
			if( sequenceInProgress ) { return; }
			switch( _eventType ) {
				case Event.GrabFearDirectlyInHub: {
					break;
				} case Event.TurnPlayerIntoSpiritToGrabSphere: {
					// the nightmare is forceFinished. nothing to do here
					return;
				} default: {
					// ignore
					return;
				}
			}
			
			StartCoroutine( doDirectGrabSequence() );
		}
		
		/// <summary>
		/// Stores the branch, saves the current season for later restoring and launches Spring. In
		/// each of the first four sessions, the fear is consumed before the current index,
		/// grabbable at it and hidden after it. For example, with one nightmare done, session 0 is
		/// consumed, 1 is grabbable, and 2 and 3 are hidden.
		/// </summary>
		public void makePlayerEntranceSequence( BranchId _fromBranchId ) {
			
			writeArchive( _fromBranchId );
			restoreSeason = Manager.seasons.season;
			Manager.seasons.setLaunchSeason( Season.Spring );
			fromBranchId = _fromBranchId;
			
			int doneCount = nightmareDoneCount;
			for( int n = 0; n < 4; n++ ) {
				SpiritFear fear = sessionInfos[n].fear;
				fear.goToState( n > doneCount ? SpiritFear.StateId.HiddenInHub
							  : n == doneCount ? SpiritFear.StateId.GrabbableInHub
							  :	                 SpiritFear.StateId.Consumed, true );
				
				var sessionInfo = sessionInfos[n];
				
				// In every other session, the entrance is hidden and the blockers are retracted.
				// Instant blockers are hidden and platforms deactivated unless the current session
				// also lists them. That check keeps shared objects in the state the current
				// session gives them, whatever order the sessions are visited in.
				if( n != doneCount ) {
					
					sessionInfo.travelEntrance.hide( true );
					
					var instantBlockers = sessionInfos[n].instantBlockers;
					var doneCountInstantBlockers = sessionInfos[doneCount].instantBlockers;
					var doneCountVisiblePlatforms = sessionInfos[doneCount].visiblePlatorms;
					
					if( !sessionInfo.instantBlockers.isNullOrEmpty() ) {
						foreach( var blocker in instantBlockers ) {
							if( doneCountInstantBlockers.isNullOrEmpty() ||
								!doneCountInstantBlockers.contains( blocker ) ) {
								blocker.changeState( SpiritEater.State.Hidden, true );
							}
						}
					}
					
					if( !sessionInfo.blockers.isNullOrEmpty() ) {
						foreach( var vignette in sessionInfo.blockers ) {
							vignette.changeState( SpiritEater.State.Retracted, true );
						}
					}
					
					if( !sessionInfo.visiblePlatorms.isNullOrEmpty() ) {
						foreach( var platform in sessionInfo.visiblePlatorms ) {
							if( platform ) {
								if( doneCountVisiblePlatforms.isNullOrEmpty() ||
									!doneCountVisiblePlatforms.contains( platform ) ) {
									platform.gameObject.SetActive(false);
								}
							}
						}
					}
				} else {
					// we are on the "done" session
					
					if( !sessionInfo.blockers.isNullOrEmpty() ) {
						foreach( var vignette in sessionInfo.blockers ) {
							vignette.changeState( SpiritEater.State.Retracted, true );
						}
					}
					
					if( !sessionInfo.instantBlockers.isNullOrEmpty() ) {
						foreach( var blocker in sessionInfo.instantBlockers ) {
							blocker.changeState( SpiritEater.State.ExpandedNotReactingToYap, true );
						}
					}
					
					if( !sessionInfo.visiblePlatorms.isNullOrEmpty() ) {
						foreach( var platform in sessionInfo.visiblePlatorms ) {
							if( platform ) {
								platform.gameObject.SetActive(true);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Marks the sequence as running, enables the invisible collision, captures the session
		/// index once and consumes that session's fear. It then waits out any playing dialog plus
		/// one second and plays the session's grab cutscene if one exists. It waits until the
		/// player is stuck or inactive plus one second, then plays the exit cutscene the same way.
		/// </summary>
		IEnumerator doDirectGrabSequence() {
			sequenceInProgress = true;
			enableInvisibleCollision( true );
			
			int doneCount = nightmareDoneCount;
			sessionInfos[doneCount].fear.goToState( SpiritFear.StateId.Consumed, false );
			if( Manager.audio.dialog.isPlaying ) {
				while( Manager.audio.dialog.isPlaying ) {
					yield return Wait.forNextFrame;
				}
				yield return Wait.forSeconds( 1f );
			}
			
			// A missing or short cutscene array, or a null entry, simply skips that cutscene.
			if( !cutscenesGrabFear.isNullOrEmpty() && cutscenesGrabFear.Length > doneCount ) {
				ICutscene grabCutscene = (ICutscene) cutscenesGrabFear[doneCount];
				if( grabCutscene != null ) {
					grabCutscene.play();
					while( grabCutscene.isPlaying ) { yield return Wait.forNextFrame; }
				}
			}
			
			PlayerController player = Manager.main.player;
			while( !player.stick.isSticked && !player.isInactive() ) {
				yield return Wait.forNextFrame;
			}
			yield return Wait.forSeconds( 1f );
			
			if( !cutscenesExitNightmare.isNullOrEmpty() && cutscenesExitNightmare.Length > doneCount ) {
				ICutscene exitCutscene = (ICutscene) cutscenesExitNightmare[doneCount];
				if( exitCutscene != null ) {
					exitCutscene.play();
					while( exitCutscene.isPlaying ) { yield return Wait.forNextFrame; }
				}
			}
			
			// Switches regions while keeping E1 and E2, then puts back the season saved by
			// makePlayerEntranceSequence.
			yield return Manager.streaming.transitionToRegionKeep( RegionId.E1, RegionId.E2 );
			Manager.seasons.setLaunchSeason( restoreSeason );
			
			// NOTE: this fixes the fucking glitch where
			// the shadow flickers for ONE frame on nightmare exit
			yield return Wait.forSeconds( 0.2f );
			
			// The player is teleported back using the branch they came from. The flag and
			// collision are cleared half a second later, and E2 is unloaded two seconds after
			// that.
			Manager.gameplay.hub.teleportPlayerFromNightmareToHub( fromBranchId );
			
			yield return Wait.forSeconds( 0.5f );
			sequenceInProgress = false;
			enableInvisibleCollision( false );
			
			yield return Wait.forSeconds( 2f );
			Manager.streaming.ensureUnloaded( RegionId.E2 );
		}
	}
}
