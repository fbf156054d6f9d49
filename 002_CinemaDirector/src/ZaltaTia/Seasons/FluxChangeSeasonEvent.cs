/*
 * In play mode, when the season manager and player exist, triggering sets the chosen season and
 * passes the player's feedbackPlayer.
 */
using Flux;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[FEvent("Swing/Change seasons")]
	public class FluxChangeSeasonEvent : FEvent
	{
		public Season season;

		protected override void OnTrigger(float timeSinceTrigger)
		{
			base.OnTrigger(timeSinceTrigger);
			if (Application.isPlaying && (bool)Manager.seasons && (bool)Manager.main.player)
			{
				Manager.seasons.setSeason(season, Manager.main.player.feedbackPlayer);
			}
		}
	}
}
