/*
 * A static registry that scene objects join and leave, letting other code find the locusts,
 * symbols, symbol points and lights pattern managers, plus the single locust ring and the single
 * cicada. The lists keep registration order and accept duplicates, and Remove drops one entry. The
 * broadcast helpers send an event to each registered locust or lights manager. The validation pair
 * sets a flag on every symbol point.
 */
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
	public static class LocustManager
	{
		static readonly List<LocustSymbolPoint> locustSymbolPoints = new List<LocustSymbolPoint>();
		static readonly List<Locust> locusts = new List<Locust>();
		public static List<LocustSymbol> locustSymbols = new List<LocustSymbol>();
		public static List<LocustSlidingRockLightsPatternManager> lightsPatternManagers = new List<LocustSlidingRockLightsPatternManager>();

		public static void register(LocustSymbolPoint _locustSymbolPoint)
		{
			locustSymbolPoints.Add(_locustSymbolPoint);
		}

		public static void unregister(LocustSymbolPoint _locustSymbolPoint)
		{
			locustSymbolPoints.Remove(_locustSymbolPoint);
		}

		public static List<Locust> allLocusts
		{
			get { return locusts; }
		}

		public static void register(Locust _locust)
		{
			locusts.Add(_locust);
		}

		public static void unregister(Locust _locust)
		{
			locusts.Remove(_locust);
		}

		public static void sendLocustEvent(EventData _evt)
		{
			// A handler that registers or unregisters a locust during this loop makes the List
			// enumerator throw.
			foreach (var _locust in locusts)
			{
				_locust.gameObject.sendEvent(_evt);
			}
		}

		public static Locust getLastLocustInFlockState()
		{
			// Returns the first match in registration order, or null when nothing matches or
			// nothing is registered.
			foreach (var _locust in locusts)
			{
				if (_locust.isLastLocustInFlockState()) return _locust;
			}

			return null;
		}

		public static Locust getFirstLocustInFlockState()
		{
			foreach (var _locust in locusts)
			{
				if (_locust.isFirstLocustInFlockState()) return _locust;
			}

			return null;
		}

		public static LocustRing locustRing { get; private set; }

		public static void register(LocustRing _locustRing)
		{
			locustRing = _locustRing;
		}

		/// <summary>
		/// Clears the slot whatever object is passed; registering a new ring simply replaces the
		/// previous one.
		/// </summary>
		public static void unregister(LocustRing _locustRing)
		{
			locustRing = null;
		}

		public static Cicada cicada { get; private set; }

		public static void register(Cicada _cicada)
		{
			cicada = _cicada;
		}

		public static void unregister(Cicada _cicada)
		{
			cicada = null;
		}

		public static void register(LocustSymbol _point)
		{
			locustSymbols.Add(_point);
		}

		public static void unregister(LocustSymbol _point)
		{
			locustSymbols.Remove(_point);
		}

		public static void register(LocustSlidingRockLightsPatternManager _manager)
		{
			lightsPatternManagers.Add(_manager);
		}

		public static void unregister(LocustSlidingRockLightsPatternManager _manager)
		{
			lightsPatternManagers.Remove(_manager);
		}

		public static void sendLightsManagerEvent(EventData _evt)
		{
			foreach (var _manager in lightsPatternManagers)
			{
				_manager.gameObject.sendEvent(_evt);
			}
		}

		/// <summary>
		/// Begin and End calls are not counted, so a single End clears the flag even after several
		/// Begins.
		/// </summary>
		internal static void symbolValidationInProgressBegin()
		{
			foreach (var _point in locustSymbolPoints)
			{
				_point.validationInProgress = true;
			}
		}

		internal static void symbolValidationInProgressEnd()
		{
			foreach (var _point in locustSymbolPoints)
			{
				_point.validationInProgress = false;
			}
		}
	}
}
