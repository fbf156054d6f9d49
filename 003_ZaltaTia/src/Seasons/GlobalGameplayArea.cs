/*
 * Holds scene-wide gameplay data and registers itself as Manager.gameplay.global while enabled.
 * The data covers per-season spirit prefabs and cinematic paths, plus the arrays of streaming
 * pages each gameplay feature depends on. Lookups map an enum value to one of these serialized
 * fields, and getTeaseAltarEntrancePage routes branches through getGameplayPageDependency.
 * restoreSpiritTutorial puts the player and a season spirit back into the tutorial setup.
 * debugAltarTease runs an altar tease directly by loading its pages, setting the quests it needs
 * and playing its cutscene.
 */
using System;
using System.Collections;
using Swing;
using ZaltaTia;
using UnityEngine;
using Wait = ZaltaTia.Wait;

namespace ZaltaTia.Seasons
{
	public abstract class GlobalGameplayArea : BaseMonoBehaviour
	{
		[Serializable]
		public struct SpiritTutorialPrefab
		{
			[Asset]
			public SpiritController winter;
			[Asset]
			public SpiritController autumn;
			[Asset]
			public SpiritController spring;
			[Asset]
			public SpiritController summer;

			/// <summary>
			/// Returns null for a season not listed; restoreSpiritTutorial treats that as nothing
			/// to restore.
			/// </summary>
			public SpiritController getPrefab(Season _season)
			{
				switch (_season)
				{
				case Season.Winter:
					return this.winter;
				case Season.Autumn:
					return this.autumn;
				case Season.Spring:
					return this.spring;
				case Season.Summer:
					return this.summer;
				}
				return null;
			}
		}
		[SerializeField]
		private SpiritTutorialPrefab spiritTutorialPrefab;
		
		[Serializable]
		public struct GameplayPageDependency
		{
			public StreamingPage[] hubRealWorldIntro;
			public StreamingPage[] teaseAltarTallgrass;
			public StreamingPage[] teaseAltarLake;
			public StreamingPage[] teaseAltarCave;
			public StreamingPage[] teaseAltarMountain;
			public StreamingPage[] tallgrassBackground;
			public StreamingPage[] tallgrassForeground;
			public StreamingPage[] foliageTop;
			public StreamingPage[] swampSurface;
			public StreamingPage[] swampSurfaceAltar;
			public StreamingPage[] swampUnderground;
			public StreamingPage[] bearAwaken;
			public StreamingPage[] bearShowWindstone;
			public StreamingPage[] spiritIntro;
			public StreamingPage[] hubNightmare;
			public StreamingPage[] glade;
		}
		/// <summary>
		/// Each array is read back through getGameplayPageDependency by its matching id.
		/// </summary>
		[SerializeField]
		public GameplayPageDependency gameplayDependencies;
		
		[Serializable]
		public struct SeasonSpiritTutorialPath
		{
			public CinematicPath autunm;
			public CinematicPath spring;
			public CinematicPath summer;
			public CinematicPath winter;
		}
		[SerializeField]
		private SeasonSpiritTutorialPath seasonSpiritTutorialPath;
		
		protected override void OnEnable()
		{
			base.OnEnable();
			Manager.gameplay.global = this;
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			Manager.gameplay.global = null;
		}
		
		/// <summary>
		/// Unlike getPrefab, an unlisted season throws instead of returning null.
		/// </summary>
		public CinematicPath getSpiritTutorialPath(Season _season)
		{
			switch (_season)
			{
			case Season.Autumn:
				return this.seasonSpiritTutorialPath.autunm;
			case Season.Spring:
				return this.seasonSpiritTutorialPath.spring;
			case Season.Summer:
				return this.seasonSpiritTutorialPath.summer;
			case Season.Winter:
				return this.seasonSpiritTutorialPath.winter;
			default:
				throw new ArgumentOutOfRangeException("_season");
			}
		}
		
		/// <summary>
		/// Maps branch A to tallgrass, B to lake, C to cave and D to mountain. With _previousAltar
		/// set, the branch is first replaced by QuestManager's previous altar branch, and null is
		/// returned when that lookup gives back the same branch. Any branch outside A to D throws.
		/// </summary>
		public StreamingPage[] getTeaseAltarEntrancePage(BranchId _branchId, bool _previousAltar = false)
		{
			BranchId branchId = _branchId;
			if (_previousAltar)
			{
				BranchId previousBranchId = QuestManager.getPreviousAltarBranch(branchId);
				if (previousBranchId == branchId)
					return null;
				branchId = previousBranchId;
			}
			switch (branchId)
			{
			case BranchId.A:
				return getGameplayPageDependency(GameplayPageDependencyId.TeaseAltarTallgrass);
			case BranchId.B:
				return getGameplayPageDependency(GameplayPageDependencyId.TeaseAltarLake);
			case BranchId.C:
				return getGameplayPageDependency(GameplayPageDependencyId.TeaseAltarCave);
			case BranchId.D:
				return getGameplayPageDependency(GameplayPageDependencyId.TeaseAltarMountain);
			default:
				throw new ArgumentOutOfRangeException("_branchId");
			}
		}
		
		public void restoreSpiritTutorial(Season _season)
		{
			// Without a prefab for the season nothing is restored, not even the player teleport.
			var spiritPrefab = this.spiritTutorialPrefab.getPrefab(_season);
			if (!spiritPrefab)
				return;

			// When the hub area and its blocker for the season's branch both exist, the player is
			// teleported to the checkpoint in region E1 nearest that blocker, facing right for
			// branches B and D. If any lookup fails, the player stays where they are.
			var specialArea = Manager.gameplay.hub;
			if (specialArea)
			{
				var branchId = _season.associatedBranchId();
				var branchBlocker = specialArea.getBlocker(branchId);
				if (branchBlocker)
				{
					var closestCheckpoint = CheckpointManager.getNearestCheckpoint(branchBlocker.transform.position2d(), RegionId.E1);
					if (closestCheckpoint)
					{
						var faceRight = (branchId == BranchId.B || branchId == BranchId.D);
						Manager.main.player.teleportTo(closestCheckpoint.position, null, faceRight, false, true, 20f);
					}
				}
			}
			
			// An existing spirit for the season is reused; otherwise a new one is created from the
			// prefab 1.5 units above the player, under the player's parent transform.
			var spirit = SeasonsSpirit.getSeasonSpirit(_season);
			if (!spirit)
			{
				var playerTr = Manager.main.player.transform;
				var playerPos = playerTr.position2d();
				var spiritPos = playerPos + Vector2.up * 1.5f;
				spirit = instantiate(spiritPrefab, playerTr.parent, (Vector3)spiritPos);
			}
			var spiritGo = spirit.gameObject;

			// Only a spirit not yet in its tutorial state gets the event, which tells it not to
			// wait for the player and to join its path at the nearest point.
			if (!spirit.isInTutorialState)
			{
				// go into the proper tutorial state
				SeasonSpiritTutorialEvent e = new SeasonSpiritTutorialEvent
				{
					sender = this,
					waitPlayer = false,
					joinNearestPointOnPath = true
				};
				spiritGo.sendEvent(e);
			}
		}
		
		/// <summary>
		/// Maps each id to its serialized array one to one; an id outside the listed cases throws.
		/// </summary>
		public StreamingPage[] getGameplayPageDependency(GameplayPageDependencyId _id)
		{
			switch (_id)
			{
			case GameplayPageDependencyId.HubRealWorld:
				return this.gameplayDependencies.hubRealWorldIntro;
			case GameplayPageDependencyId.TeaseAltarTallgrass:
				return this.gameplayDependencies.teaseAltarTallgrass;
			case GameplayPageDependencyId.TeaseAltarLake:
				return this.gameplayDependencies.teaseAltarLake;
			case GameplayPageDependencyId.TeaseAltarMountain:
				return this.gameplayDependencies.teaseAltarMountain;
			case GameplayPageDependencyId.TeaseAltarCave:
				return this.gameplayDependencies.teaseAltarCave;
			case GameplayPageDependencyId.TallgrassBackground:
				return this.gameplayDependencies.tallgrassBackground;
			case GameplayPageDependencyId.TallgrassForeground:
				return this.gameplayDependencies.tallgrassForeground;
			case GameplayPageDependencyId.FoliageTop:
				return this.gameplayDependencies.foliageTop;
			case GameplayPageDependencyId.SwampSurface:
				return this.gameplayDependencies.swampSurface;
			case GameplayPageDependencyId.SwampUnderGround:
				return this.gameplayDependencies.swampUnderground;
			case GameplayPageDependencyId.SwampSurfaceAltar:
				return this.gameplayDependencies.swampSurfaceAltar;
			case GameplayPageDependencyId.BearAwaken:
				return this.gameplayDependencies.bearAwaken;
			case GameplayPageDependencyId.BearShowWindstone:
				return this.gameplayDependencies.bearShowWindstone;
			case GameplayPageDependencyId.SpiritIntro:
				return this.gameplayDependencies.spiritIntro;
			case GameplayPageDependencyId.HubNightmare:
				return this.gameplayDependencies.hubNightmare;
			case GameplayPageDependencyId.Glade:
				return this.gameplayDependencies.glade;
			default:
				throw new ArgumentOutOfRangeException("_id");
			}
		}
		
		public void debugAltarTease(BranchId _branchId)
		{
			StartCoroutine(debugAltarTeaseCoroutine(_branchId));
		}
		
		private IEnumerator debugAltarTeaseCoroutine(BranchId _branchId)
		{
			// Pages are loaded only when some are missing. The coroutine then waits until all
			// report loaded, plus one more frame, before touching the altar.
			var pages = Manager.gameplay.global.getTeaseAltarEntrancePage(_branchId);
			if (!pages.isNullOrEmpty() && !pages.allLoaded())
			{
				pages.ensureLoaded();
				while (!pages.allLoaded())
				{
					yield return Wait.forNextFrame;
				}
				yield return Wait.forNextFrame;
			}
			
			// Sets the state the tease needs: the spirit power, the first ritual quest and the
			// handler's own quest, then plays its cutscene.
			Manager.main.player.setPower(PlayerController.Power.Spirit, true);
			QuestManager.setCompleted(Quest.Part1Ritual);
			
			var teaseHandler = Manager.gameplay.getAltarTeaseHandler(_branchId, false);
			teaseHandler.setQuestCompleted();
			teaseHandler.cutscene.play();
			
			while (teaseHandler.cutscene.isPlaying)
			{
				yield return Wait.forNextFrame;
			}
			
			// After the cutscene ends, waits one second before fading in.
			yield return Wait.forSeconds(1f);
			
			Manager.ui.fade.fadeIn(1f, true);
		}
	}
}
