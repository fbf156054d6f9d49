/*
 * Keeps track of which player and which season-powered spirit stand on a ritual stele, and routes
 * tutorial commands to the spirit of one season. Stele and tutorial triggers turn raw TriggerData
 * into typed events. The stele sends a RitualSteleEvent back to the object that activated the
 * trigger, and onPlayer and onSpirit record or drop references according to the stele's Idle or
 * SeasonRitual state. The tutorial triggers filter entries by current season and by entry side,
 * then deliver their payload through SeasonsSpirit. SeasonsSpirit is a static registry holding at
 * most one SpiritController per season.
 */
using System;
using Swing;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZaltaTia.Seasons
{
	public abstract class RitualStele : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		#region API

		public Transform ritualCenterAnchor { get { return m_ritualCenterAnchor; } }

		/// <summary>
		/// Uses Unity's object-to-bool conversion, so this is false both when no player is recorded
		/// and when the recorded player object has been destroyed.
		/// </summary>
		public bool isPlayerOverlapping { get { return player; } }

		#endregion
		#region internals

		/// <summary>
		/// Idle is the first member, so a new stele starts in Idle and a first goToState(Idle)
		/// returns early without clearing anything.
		/// </summary>
		private enum State
		{
			Idle,
			SeasonRitual
		}

		[SerializeField, FormerlySerializedAs("ritualCenterAnchor")]
		private Transform m_ritualCenterAnchor;

		private State state;

		[Header("internal")]
		public FeedbackPlayer feedbackPlayer;

		private SpiritController seasonSpirit;
		private PlayerController player;
		
		/// <summary>
		/// Only entering Idle clears the recorded spirit and player. Entering SeasonRitual keeps
		/// them, so whoever was on the stele when the ritual began stays recorded until the ritual
		/// ends.
		/// </summary>
		private void goToState(State _state)
		{
			if (_state == state)
				return;

			state = _state;

			switch (_state)
			{
				case State.Idle:
					seasonSpirit = null;
					player = null;
					break;
			}
		}

		/// <summary>
		/// Once in SeasonRitual, exits no longer drop the player or the spirit; see onPlayer and
		/// onSpirit.
		/// </summary>
		public void seasonRitualBegin(Season _seasonRitualType)
		{
			goToState(State.SeasonRitual);
		}

		public void seasonRitualEnd(Season _seasonRitualType)
		{
			goToState(State.Idle);
		}

		/// <summary>
		/// Any trigger state other than Enter is reported as Exit. The event goes to the activator,
		/// not to the stele, so the receiving object decides whether to call back into onPlayer or
		/// onSpirit.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			RitualSteleEvent evt = new RitualSteleEvent();
			evt.stele = this;
			evt.state = _data.state == TriggerData.State.Enter ? RitualSteleEvent.State.Enter : RitualSteleEvent.State.Exit;

			_data.activator.sendEvent(evt);
		}

		/// <summary>
		/// Enter always overwrites the recorded player. An Exit during a ritual is ignored, so
		/// isPlayerOverlapping stays true until seasonRitualEnd moves the stele to Idle.
		/// </summary>
		internal void onPlayer(PlayerController _player, RitualSteleEvent _event)
		{
			switch (_event.state)
			{
				case RitualSteleEvent.State.Enter:
					player = _player;
					break;

				case RitualSteleEvent.State.Exit:
					if (state == State.Idle)
						player = null;
					break;
			}
		}

		/// <summary>
		/// On Enter, spirits with no season power are ignored, and a later powered spirit replaces
		/// the earlier one. The hub is notified only when one exists.
		/// </summary>
		internal void onSpirit(SpiritController _spirit, RitualSteleEvent _event)
		{
			switch (_event.state)
			{
				case RitualSteleEvent.State.Enter:
					if (_spirit.hasAnySeasonPower())
					{
						seasonSpirit = _spirit;
						if (Manager.gameplay.hub)
							Manager.gameplay.hub.onSeasonSpiritEnterRitualStele(seasonSpirit);
						// Yap reaction is switched off while the spirit is on the stele; the Exit
						// branch switches it back on.
						seasonSpirit.reactToYap(false);
					}
					break;

				// Exits during a ritual change nothing. Otherwise the exiting spirit must have a
				// season power and a spirit must be recorded; the re-enable and the clear then act
				// on the recorded spirit.
				case RitualSteleEvent.State.Exit:
					if (state != State.SeasonRitual)
					{
						if (_spirit.hasAnySeasonPower() && seasonSpirit)
						{
							seasonSpirit.reactToYap(true);
							seasonSpirit = null;
						}
					}
					break;
			}
		}

		#endregion
	}

	/// <summary>
	/// Payload sent to a season spirit to start its tutorial.
	/// </summary>
	public class SeasonSpiritTutorialEvent : EventData
	{
		public bool joinNearestPointOnPath;
		public bool    waitPlayer;
	}

	public abstract class SeasonSpiritStartTutorialOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public Season seasonSpirit  ;
		public bool   joinNearestPointOnPath;
		public bool   waitPlayer = true;

		/// <summary>
		/// Sends on both Enter and Exit, because the trigger state is not checked.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			SeasonSpiritTutorialEvent evt = new SeasonSpiritTutorialEvent();
			evt.sender = this;
			evt.joinNearestPointOnPath = joinNearestPointOnPath;
			evt.waitPlayer    = waitPlayer   ;
			SeasonsSpirit.sendEvent(seasonSpirit, evt);
		}
	}

	public class SeasonSpiritTutorialSeasonEvent : EventData
	{
		public Season season;
		public float delay;
		public bool useRevertChangeDuration;
		public float revertChangeDuration;
	}

	public abstract class SeasonSpiritTutorialChangeSeasonOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public Season seasonSpirit;
		[Tooltip("determine if the trigger should be filtered depending current season")]
		public SeasonMask filterCurrentSeason;

		[Tooltip("determine if the trigger should be filtered depending the position on the entering")]
		public SpiritFilterTriggerMove filterTriggerMove  ;
		public Season season;
		public float delay;
		public bool useRevertChangeDuration;
		[DependsOn("useRevertChangeDuration")]
		public float revertChangeDuration;

		/// <summary>
		/// Only entries count. Each filter below can drop the entry before anything is sent.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (_data.state != TriggerData.State.Enter)
				return;

			//filter current season
			if (filterCurrentSeason.hasAnyFlag() && !filterCurrentSeason.hasFlag(Manager.seasons.season))
			{
				// An empty mask disables the season filter; otherwise the current season must be
				// one of the flagged seasons.
				return;
			}

			//filter positions
			if (filterTriggerMove != SpiritFilterTriggerMove.None)
			{
				// The offset runs from this trigger to the activator at the moment of entry.
				// Example: activator at x=3, trigger at x=5 gives offset.x = -2. RightToLeft
				// rejects that entry because the activator came from the left. An offset of
				// exactly 0 passes both filters.
				var offset = _data.activator.transform.position2d() - this.transform.position2d();
				switch (filterTriggerMove)
				{
					case SpiritFilterTriggerMove.RightToLeft:
						if (offset.x < 0)
							return;
						break;
					case SpiritFilterTriggerMove.LeftToRight:
						if (offset.x > 0)
							return;
						break;
				}
			}

			// Copies the inspector values into a fresh event for each accepted entry.
			SeasonSpiritTutorialSeasonEvent evt = new SeasonSpiritTutorialSeasonEvent();
			evt.sender = this;
			evt.season = this.season;
			evt.delay = this.delay;
			evt.useRevertChangeDuration = this.useRevertChangeDuration;
			evt.revertChangeDuration = this.revertChangeDuration;
			SeasonsSpirit.sendEvent(this.seasonSpirit, evt);
		}
	}

	public class SeasonSpiritTutorialMoveEvent : EventData
	{
		public SpiritTutorialMoveType move;
		public SpiritTutorialCameraType camera;
	}

	public abstract class SeasonSpiritTutorialMoveOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public Season seasonSpirit;
		[Tooltip("determine if the trigger should be filtered depending current season")]
		public SeasonMask filterCurrentSeason;

		[Tooltip("determine if the trigger should be filtered depending the position on the entering")]
		public SpiritFilterTriggerMove filterTriggerMove;
		public SpiritTutorialMoveType   move;
		public SpiritTutorialCameraType camera;

		/// <summary>
		/// Same Enter, season and side filters as the change-season trigger, but it sends a move
		/// and camera request.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _data)
		{
			if (_data.state != TriggerData.State.Enter)
				return;

			//filter current season
			if (filterCurrentSeason.hasAnyFlag() && !filterCurrentSeason.hasFlag(Manager.seasons.season))
			{
				return;
			}

			//filter positions
			if (filterTriggerMove != SpiritFilterTriggerMove.None)
			{
				var offset = _data.activator.transform.position2d() - this.transform.position2d();
				switch (filterTriggerMove)
				{
					case SpiritFilterTriggerMove.RightToLeft:
						if (offset.x < 0)
							return;
						break;
					case SpiritFilterTriggerMove.LeftToRight:
						if (offset.x > 0)
							return;
						break;
				}
			}

			SeasonSpiritTutorialMoveEvent evt = new SeasonSpiritTutorialMoveEvent();
			evt.sender = this;
			evt.move   = this.move  ;
			evt.camera = this.camera;
			SeasonsSpirit.sendEvent(this.seasonSpirit, evt);
		}
	}


	/// <summary>
	/// Seasons spirits utility class.
	/// </summary>
	public static class SeasonsSpirit
	{
		#region API

		/// <summary>
		/// One slot per season. Registering overwrites the slot, so only the latest spirit with a
		/// given power is reachable.
		/// </summary>
		private static SpiritController autumn;
		private static SpiritController spring;
		private static SpiritController summer;
		private static SpiritController winter;

		/// <summary>
		/// Reuses the spirit already registered for the prefab's power: it is moved under the spawn
		/// point's parent and placed at the spawn point's x and y with z = _depth. A new object is
		/// created and registered only when the slot is empty. Example: spawn at (4, 2) with depth
		/// -1 places the spirit at (4, 2, -1).
		/// </summary>
		public static SpiritController instantiate(
			SpiritController _prefab,
			Transform _spawnPoint,
			float _depth)
		{
			Season season = _prefab.getSeasonPower();
			SpiritController existingSpirit = getSeasonSpirit(season);

			Vector2 spirithPos = _spawnPoint.position2d();
			Vector3 spirithFullPos = new Vector3(spirithPos.x, spirithPos.y, _depth);
			SpiritController spirit;

			if (existingSpirit) {
				existingSpirit.transform.parent = _spawnPoint.parent;
				existingSpirit.transform.position = spirithFullPos;
				spirit = existingSpirit;
			}
			else
			{
				spirit = BaseMonoBehaviour.instantiate<SpiritController>(_prefab, _spawnPoint.parent, spirithFullPos);
				register(spirit);
			}

			return spirit;
		}

		/// <summary>
		/// Sends the event to the spirit of the given season, if any.
		/// </summary>
		public static void sendEvent(Season _season, EventData _event)
		{
			// Does nothing when no spirit is registered for the season.
			SpiritController spirit = getSeasonSpirit(_season);

			if (spirit)
				spirit.gameObject.sendEvent(_event);
		}

		public static void register(SpiritController _spiritController)
		{
			handleRegistration(_spiritController, true);
		}

		/// <summary>
		/// Clears the slot for the controller's power, even if that slot currently holds a
		/// different controller.
		/// </summary>
		public static void unregister(SpiritController _spiritController)
		{
			handleRegistration(_spiritController, false);
		}

		/// <summary>
		/// Gets the given season spirit visibility.
		/// </summary>
		/// <returns><c>true</c>, if visible, <c>false</c> otherwise.</returns>
		/// <param name="_season">Season.</param>
		public static bool isVisible(Season _season)
		{
			// True only while a live spirit is registered for the season; this does not look at
			// rendering.
			SpiritController spirit = getSeasonSpirit(_season);
			return (bool)spirit;
		}

		private static void handleRegistration(SpiritController _spiritController, bool _register)
		{
			// Controllers without a season power never touch the registry.
			if (!_spiritController.hasAnySeasonPower())
				return;

			Season           power = _spiritController.getSeasonPower();
			SpiritController ctrlr = _register ? _spiritController : null;

			switch (power)
			{
				case Season.Autumn:
					autumn = ctrlr;
					break;
				case Season.Spring:
					spring = ctrlr;
					break;
				case Season.Summer:
					summer = ctrlr;
					break;
				case Season.Winter:
					winter = ctrlr;
					break;
			}
		}

		/// <summary>
		/// Any value other than the four seasons throws.
		/// </summary>
		public static SpiritController getSeasonSpirit(Season _season)
		{
			switch (_season)
			{
				case Season.Autumn:
					return autumn;

				case Season.Spring:
					return spring;

				case Season.Summer:
					return summer;

				case Season.Winter:
					return winter;

				default:
					throw new ArgumentOutOfRangeException(nameof(_season));
			}
		}

		/// <summary>
		/// Fixed branch-to-season mapping (A to Winter, B to Autumn, C to Spring, D to Summer); any
		/// other branch gives null.
		/// </summary>
		public static SpiritController getSeasonSpirit(BranchId _branch)
		{
			switch (_branch)
			{
				case BranchId.A:
					return getSeasonSpirit(Season.Winter);

				case BranchId.B:
					return getSeasonSpirit(Season.Autumn);

				case BranchId.C:
					return getSeasonSpirit(Season.Spring);

				case BranchId.D:
					return getSeasonSpirit(Season.Summer);

				default:
					return null;
			}
		}


		/// <summary>
		/// Checks in the order autumn, winter, spring, summer and returns the first one in its
		/// tutorial state, so if two are in tutorial the earlier one wins.
		/// </summary>
		public static SpiritController getSeasonSpiritInTutorial()
		{
			if (autumn && autumn.isInTutorialState) return autumn;
			if (winter && winter.isInTutorialState) return winter;
			if (spring && spring.isInTutorialState) return spring;
			if (summer && summer.isInTutorialState) return summer;
			return null;
		}



		#endregion
	}
}
