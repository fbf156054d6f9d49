/*
 * Converts save-state values to Boomlagoon JsonValue and back so that archive data of several game
 * objects can be stored in one JSON tree. toJson checks the runtime type against a fixed list.
 * Enums, bools and ints become plain JSON values. Each archive type is cast to JsonValue, which
 * compiles only because that type supplies its own conversion. fromJson goes the other way. For
 * JSON objects it reads the "__type" entry and matches it against the JsonKeys strings, so a round
 * trip works only if each archive type writes that entry with its key from this list.
 */
using System;
using Boomlagoon.Json;
using UnityEngine;

namespace ZaltaTia.Seasons {
	/// <summary>
	/// Can serialize and deserialize any archive object into a JSON object, by using the type sub-entry
	/// </summary>
	public static class PersistentArchiveFactory {

	#region TYPES

		//--------------------------------------------------------------------------------------------------

		private static class JsonKeys {

			/// <summary>
			/// Each key joins the owning type and its nested type with an underscore. Supporting a
			/// new archive type needs a key here, a branch in toJson and a branch in fromJson.
			/// </summary>
			public const string
				Altar_PersistentData						= "Altar_PersistentData",
				BaseWindStone_ArchiveData					= "BaseWindStone_ArchiveData",
				CrawlerController_ArchiveData				= "CrawlerController_ArchiveData",
				EelVortexSituationBase_ArchiveState			= "EelVortexSituationBase_ArchiveState",
				Geyser_ArchiveData							= "Geyser_ArchiveData",
				JellyfishController_ArchiveData				= "JellyfishController_ArchiveData",
				Locust_ArchiveData							= "Locust_ArchiveData",
				LocustRing_PersistentData					= "LocustRing_PersistentData",
				LocustSlidingRock_PersistentData			= "LocustSlidingRock_PersistentData",
				MushroomCrawlerSpawner_ArchiveData			= "MushroomCrawlerSpawner_ArchiveData",
				MushroomPlatform_ArchiveData				= "MushroomPlatform_ArchiveData",
				Snowtree_SaveData							= "Snowtree_SaveData",
				SpiritEater_ArchiveData						= "SpiritEater_ArchiveData",
				WindLeaf_ArchiveData						= "WindLeaf_ArchiveData";
		}

		//--------------------------------------------------------------------------------------------------

	#endregion

	#region SERIALIZATION & DESERIALIZATION

		//--------------------------------------------------------------------------------------------------

		public static JsonValue toJson(object _obj) {
			// primitives...
			if (_obj is Enum    ) { return (int )  _obj; }
			// Enums are written as their int value, so fromJson hands them back as a plain int and
			// the caller has to cast to the enum again.
			if (_obj is bool    ) { return (bool)  _obj; }
			if (_obj is int     ) { return (int )  _obj; }

			// objects...
			if (_obj is Altar.PersistentData					) { return (Altar.PersistentData)						_obj; }
			// The checks run top to bottom and the first match returns. Each cast runs that
			// archive type's own conversion to JsonValue.
			if (_obj is BaseWindStone.ArchiveData				) { return (BaseWindStone.ArchiveData)					_obj; }
			if (_obj is CrawlerController.ArchiveData			) { return (CrawlerController.ArchiveData)				_obj; }
			if (_obj is EelVortexSituationBase.ArchiveState		) { return (EelVortexSituationBase.ArchiveState)		_obj; }
			if (_obj is Geyser.ArchiveData						) { return (Geyser.ArchiveData)							_obj; }
			if (_obj is JellyfishController.ArchiveData			) { return (JellyfishController.ArchiveData)			_obj; }
			if (_obj is Locust.ArchiveData						) { return (Locust.ArchiveData)							_obj; }
			if (_obj is LocustRing.PersistentData				) { return (LocustRing.PersistentData)					_obj; }
			if (_obj is LocustSlidingRock.PersistentData		) { return (LocustSlidingRock.PersistentData)			_obj; }
			if (_obj is MushroomCrawlerSpawner.ArchiveData		) { return (MushroomCrawlerSpawner.ArchiveData)			_obj; }
			if (_obj is MushroomPlatform.ArchiveData			) { return (MushroomPlatform.ArchiveData)				_obj; }
			if (_obj is Snowtree.SaveData						) { return (Snowtree.SaveData)							_obj; }
			if (_obj is SpiritEater.ArchiveData					) { return (SpiritEater.ArchiveData)					_obj; }
			if (_obj is WindLeaf.ArchiveData					) { return (WindLeaf.ArchiveData)						_obj; }

			// A null _obj matches none of the checks, so it reaches this line and _obj.GetType()
			// throws a NullReferenceException instead of the descriptive exception.
			throw new Exception("type '{0}' is not in PersistentArchiveFactory".format(_obj.GetType()));
		}

		//--------------------------------------------------------------------------------------------------

		public static object fromJson(JsonValue _value) {
			switch (_value.Type) {
				case JsonValueType.Boolean: return  (bool)_value;
				// Every JSON number is read back as an int, because toJson never writes floats.
				case JsonValueType.Number:  return   (int)_value;
				// Strings are accepted on the way in even though toJson never produces them.
				case JsonValueType.String:	return (string)_value;

				case JsonValueType.Object:
#pragma warning disable 219
					// The type tag selects which archive conversion to run. An object without a
					// matching tag falls through to the exception below.
					string type = _value.Object.GetString("__type");

					// Tags are compared as exact strings. The cast invokes the archive type's
					// conversion from JsonValue.
					if (type == JsonKeys.Altar_PersistentData					) { return (Altar.PersistentData)						_value; }
					if (type == JsonKeys.BaseWindStone_ArchiveData				) { return (BaseWindStone.ArchiveData)					_value; }
					if (type == JsonKeys.CrawlerController_ArchiveData			) { return (CrawlerController.ArchiveData)				_value; }
					if (type == JsonKeys.EelVortexSituationBase_ArchiveState	) { return (EelVortexSituationBase.ArchiveState)		_value; }
					if (type == JsonKeys.Geyser_ArchiveData						) { return (Geyser.ArchiveData)							_value; }
					if (type == JsonKeys.JellyfishController_ArchiveData		) { return (JellyfishController.ArchiveData)			_value; }
					if (type == JsonKeys.Locust_ArchiveData						) { return (Locust.ArchiveData)							_value; }
					if (type == JsonKeys.LocustRing_PersistentData				) { return (LocustRing.PersistentData)					_value; }
					if (type == JsonKeys.LocustSlidingRock_PersistentData		) { return (LocustSlidingRock.PersistentData)			_value; }
					if (type == JsonKeys.MushroomCrawlerSpawner_ArchiveData		) { return (MushroomCrawlerSpawner.ArchiveData)			_value; }
					if (type == JsonKeys.MushroomPlatform_ArchiveData			) { return (MushroomPlatform.ArchiveData)				_value; }
					if (type == JsonKeys.Snowtree_SaveData						) { return (Snowtree.SaveData)							_value; }
					if (type == JsonKeys.SpiritEater_ArchiveData				) { return (SpiritEater.ArchiveData)					_value; }
					if (type == JsonKeys.WindLeaf_ArchiveData					) { return (WindLeaf.ArchiveData)						_value; }
					// The exception message names the unknown tag that was read.
					throw new Exception("type '{0}' is not in PersistentArchiveFactory".format(type));
#pragma warning restore 219
			}
			// Value types with no case here, such as arrays or null, throw here.
			throw new ArgumentOutOfRangeException();
		}

	#endregion

		//--------------------------------------------------------------------------------------------------
	}
}
