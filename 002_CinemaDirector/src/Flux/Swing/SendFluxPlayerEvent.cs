/*
 * Offers one public method per player message, each sending an event with this component as
 * sender. Every method resolves the player through tryGetPlayerGameObject first. It does nothing
 * in edit mode or when the manager or its player is missing. Only the autumn and winter grants
 * exist here, and each sends an unlock GrantPowerEvent with that single power mask.
 */
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Flux.Swing
{
	public class SendFluxPlayerEvent : BaseMonoBehaviour
	{
		public void startStuckOnPlatform()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				StuckOnPlatformEvent stuckOnPlatformEvent = new StuckOnPlatformEvent();
				stuckOnPlatformEvent.sender = this;
				stuckOnPlatformEvent.state = StuckOnPlatformEvent.State.Start;
				// allowEdgeTransition is set only on start; stop sends just the state.
				stuckOnPlatformEvent.allowEdgeTransition = true;
				_player.sendEvent(stuckOnPlatformEvent);
			}
		}

		public void stopStuckOnPlatform()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				StuckOnPlatformEvent stuckOnPlatformEvent = new StuckOnPlatformEvent();
				stuckOnPlatformEvent.sender = this;
				stuckOnPlatformEvent.state = StuckOnPlatformEvent.State.Stop;
				_player.sendEvent(stuckOnPlatformEvent);
			}
		}

		public void giveControlBack()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				_player.sendEvent(new GiveControlBackEvent
				{
					sender = this
				});
			}
		}

		/// <summary>
		/// Sends a GardianGrantSeasonSequenceEvent with no field set other than sender.
		/// </summary>
		public void enterCraneGrantSeasonState()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				_player.sendEvent(new GardianGrantSeasonSequenceEvent
				{
					sender = this
				});
			}
		}

		public void grantAutumnSeason()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				_player.sendEvent(new GrantPowerEvent
				{
					sender = this,
					mode = GrantPowerMode.Unlock,
					powerMask = PlayerController.PowerMask.Autumn
				});
			}
		}

		public void grantWinterSeason()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				_player.sendEvent(new GrantPowerEvent
				{
					sender = this,
					mode = GrantPowerMode.Unlock,
					powerMask = PlayerController.PowerMask.Winter
				});
			}
		}

		private bool tryGetPlayerGameObject(out GameObject _player)
		{
			// Outside play mode no event is sent, so calling these methods in the editor has no
			// effect.
			if (!Application.isPlaying)
			{
				_player = null;
				return false;
			}
			if (!Manager.main || !Manager.main.player)
			{
				_player = null;
				return false;
			}
			_player = Manager.main.player.gameObject;
			return true;
		}
	}
}
