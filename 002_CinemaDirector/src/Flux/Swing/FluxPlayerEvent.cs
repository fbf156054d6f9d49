/*
 * Turns a timeline trigger into one message sent to the player object. The chosen eventType
 * decides which event is built, and the main manager is the sender. Every branch first resolves
 * the player through tryGetPlayerGameObject, and does nothing outside play mode or when the
 * manager or player is missing. The season grants all send an unlock GrantPowerEvent carrying the
 * matching power mask.
 */
using System;
using Flux;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Flux.Swing
{
	[FEvent("Swing/Player Event")]
	public class FluxPlayerEvent : FEvent
	{
		public enum EventType
		{
			StartStuckOnPlatform,
			StopStuckOnPlatform,
			GiveControlBack,
			EnterGardianGrantSeasonState,
			GrantSeasonAutumn,
			GrantSeasonSpring,
			GrantSeasonSummer,
			GrantSeasonWinter
		}

		public EventType eventType;

		/// <summary>
		/// This is read on each access, so events carry whatever Manager.main is at send time.
		/// </summary>
		private static BaseMonoBehaviour eventSender => Manager.main;

		protected override void OnTrigger(float timeSinceTrigger)
		{
			base.OnTrigger(timeSinceTrigger);
			switch (eventType)
			{
			case EventType.StartStuckOnPlatform:
				startStuckOnPlatform();
				break;
			case EventType.StopStuckOnPlatform:
				stopStuckOnPlatform();
				break;
			case EventType.GiveControlBack:
				giveControlBack();
				break;
			case EventType.EnterGardianGrantSeasonState:
				enterGardianGrantSeasonState();
				break;
			case EventType.GrantSeasonAutumn:
				grantSeason(Season.Autumn);
				break;
			case EventType.GrantSeasonSpring:
				grantSeason(Season.Spring);
				break;
			case EventType.GrantSeasonSummer:
				grantSeason(Season.Summer);
				break;
			case EventType.GrantSeasonWinter:
				grantSeason(Season.Winter);
				break;
			default:
				// Reached only for values outside the declared enum, such as a cast integer; it
				// throws at trigger time.
				throw new ArgumentOutOfRangeException();
			}
		}

		private void startStuckOnPlatform()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				StuckOnPlatformEvent stuckOnPlatformEvent = new StuckOnPlatformEvent();
				stuckOnPlatformEvent.sender = eventSender;
				stuckOnPlatformEvent.state = StuckOnPlatformEvent.State.Start;
				// Only the start message sets allowEdgeTransition; the stop message leaves it at
				// its default.
				stuckOnPlatformEvent.allowEdgeTransition = true;
				_player.sendEvent(stuckOnPlatformEvent);
			}
		}

		private void stopStuckOnPlatform()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				StuckOnPlatformEvent stuckOnPlatformEvent = new StuckOnPlatformEvent();
				stuckOnPlatformEvent.sender = eventSender;
				stuckOnPlatformEvent.state = StuckOnPlatformEvent.State.Stop;
				_player.sendEvent(stuckOnPlatformEvent);
			}
		}

		private void giveControlBack()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				_player.sendEvent(new GiveControlBackEvent
				{
					sender = eventSender
				});
			}
		}

		private void enterGardianGrantSeasonState()
		{
			if (tryGetPlayerGameObject(out var _player))
			{
				_player.sendEvent(new GardianGrantSeasonSequenceEvent
				{
					sender = eventSender
				});
			}
		}

		private void grantSeason(Season _season)
		{
			if (!tryGetPlayerGameObject(out var _player))
			{
				return;
			}
			GrantPowerEvent grantPowerEvent = new GrantPowerEvent();
			grantPowerEvent.sender = eventSender;
			grantPowerEvent.mode = GrantPowerMode.Unlock;
			// OnTrigger passes in only these four seasons, and each maps to the power mask of the
			// same name.
			switch (_season)
			{
			case Season.Autumn:
				grantPowerEvent.powerMask = PlayerController.PowerMask.Autumn;
				break;
			case Season.Spring:
				grantPowerEvent.powerMask = PlayerController.PowerMask.Spring;
				break;
			case Season.Summer:
				grantPowerEvent.powerMask = PlayerController.PowerMask.Summer;
				break;
			case Season.Winter:
				grantPowerEvent.powerMask = PlayerController.PowerMask.Winter;
				break;
			}
			_player.sendEvent(grantPowerEvent);
		}

		private bool tryGetPlayerGameObject(out GameObject _player)
		{
			// The play-mode check comes first, so scrubbing the timeline in the editor never sends
			// gameplay events.
			if (!Application.isPlaying)
			{
				_player = null;
				return false;
			}
			// Unity's overloaded bool test also treats destroyed objects as missing.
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
