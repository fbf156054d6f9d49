/*
 * Spawns a season spirit from a prefab and relays commands to the spirit that SeasonsSpirit
 * reports as being in its tutorial. spawn instantiates the spirit and starts its tutorial by
 * sending it a SeasonSpiritTutorialEvent. Every other method looks up the tutorial spirit on each
 * call and does nothing when there is none.
 */
using Swing;
using Swing.Animation;
using ZaltaTia;
using UnityEngine;
using UnityEngine.Events;

namespace ZaltaTia.Seasons
{
	public abstract class CutsceneSeasonSpiritHelper : BaseMonoBehaviour
	{
		[Asset]
		public SpiritController seasonSpiritPrefab;
		public float depth = -0.011f;
		public Transform spawnPoint;
		public bool waitPlayer = true;
		
		/// <summary>
		/// Returns without spawning outside play mode, when the seasons manager or the player is
		/// missing, or when no prefab is set.
		/// </summary>
		public void spawn() {

			if( !Application.isPlaying ) { return; }
			if( ( Manager.seasons == null ) || ( Manager.main.player == null ) ) { return; }
			if( seasonSpiritPrefab == null ) { return; }
			PlayerController player = Manager.main.player;
		
			// Uses spawnPoint when it is assigned, otherwise this object's own transform, and
			// passes depth through unchanged.
			var seasonSpiritInst = SeasonsSpirit.instantiate(
				seasonSpiritPrefab, spawnPoint != null ? spawnPoint : transform, depth
			);
			
			// The event names the player as sender and copies waitPlayer from this component.
			// joinNearestPointOnPath is always false here.
			seasonSpiritInst.gameObject.sendEvent(new SeasonSpiritTutorialEvent {
				sender = player,
				joinNearestPointOnPath = false,
				waitPlayer = this.waitPlayer
			});
		}
		
		public void tutorialSpiritChangeSeason() {
			SpiritController seasonSpiritInTutorial = SeasonsSpirit.getSeasonSpiritInTutorial();
            if (seasonSpiritInTutorial != null) {
				seasonSpiritInTutorial.changeSeason();
			}
		}

		/// <summary>
		/// Always picks a season other than the current power, following the cycle Spring to
		/// Autumn, Autumn to Winter, Winter to Summer and Summer to Spring. For example, Summer
		/// becomes Spring. Any other value leaves the spirit unchanged.
		/// </summary>
		public void tutorialSpiritChangeToOtherSeason()
        {
			SpiritController seasonSpiritInTutorial = SeasonsSpirit.getSeasonSpiritInTutorial();
			if (seasonSpiritInTutorial != null)
			{
				Season currSeason = seasonSpiritInTutorial.getSeasonPower();
                switch (currSeason)
                {
                    case Season.Spring: { seasonSpiritInTutorial.changeSeasonRegardlessPower(Season.Autumn); break; }
                    case Season.Summer: { seasonSpiritInTutorial.changeSeasonRegardlessPower(Season.Spring); break; }
                    case Season.Autumn: { seasonSpiritInTutorial.changeSeasonRegardlessPower(Season.Winter); break; }
                    case Season.Winter: { seasonSpiritInTutorial.changeSeasonRegardlessPower(Season.Summer); break; }
                    default: break;
                }
                
            }
        }
		
		/// <summary>
		/// Same as interruptTutorialMove, but with a speed factor of 10 instead of 1.
		/// </summary>
		public void interruptTutorialMoveFast() {
			SpiritController seasonSpiritInTutorial = SeasonsSpirit.getSeasonSpiritInTutorial();
            if (seasonSpiritInTutorial != null) {
				seasonSpiritInTutorial.interruptTutorialMove(_speedFactor:10f);
			}
		}
		
		public void interruptTutorialMove() {
			SpiritController seasonSpiritInTutorial = SeasonsSpirit.getSeasonSpiritInTutorial();
            if (seasonSpiritInTutorial != null) {
				seasonSpiritInTutorial.interruptTutorialMove(_speedFactor:1.0f);
			}
		}
		
		public void moveInFrontOfPlayerTutorialMove() {
			SpiritController seasonSpiritInTutorial = SeasonsSpirit.getSeasonSpiritInTutorial();
            if (seasonSpiritInTutorial != null) {
				seasonSpiritInTutorial.moveInFrontOfPlayerTutorialMove();
			}
		}
		
		public void disableSubject() {
			SpiritController seasonSpiritInTutorial = SeasonsSpirit.getSeasonSpiritInTutorial();
            if (seasonSpiritInTutorial != null) {
				seasonSpiritInTutorial.subjectEnabled(_enabled:false);
			}
		}
		
		public void enableSubject() {
			SpiritController seasonSpiritInTutorial = SeasonsSpirit.getSeasonSpiritInTutorial();
            if (seasonSpiritInTutorial != null) {
				seasonSpiritInTutorial.subjectEnabled(_enabled:true);
			}
		}
	}
}
