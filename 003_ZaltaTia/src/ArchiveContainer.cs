using System;
using System.Collections.Generic;
using System.Globalization;
using Boomlagoon.Json;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	/// <summary>
	/// Holds the archived values of one scene part, one value per client id. Values come back as
	/// stored, except after a JSON round trip where they go through PersistentArchiveFactory.
	/// </summary>
	public class ArchiveContainer
	{
		private readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public void save<T>(int _id, T _value)
		{
			values[_id] = _value;
		}

		/// <summary>
		/// False when nothing was saved under _id; _value is then default.
		/// </summary>
		public bool read<T>(int _id, out T _value)
		{
			object value;
			if (values.TryGetValue(_id, out value))
			{
				_value = (T)value;
				return true;
			}
			_value = default(T);
			return false;
		}

		public int count(Predicate<object> _match)
		{
			int count = 0;
			foreach (object value in values.Values)
			{
				if (_match(value))
				{
					++count;
				}
			}
			return count;
		}

		public JsonObject toJson()
		{
			var json = new JsonObject();
			foreach (KeyValuePair<int, object> pair in values)
			{
				json.Add(pair.Key.ToString(CultureInfo.InvariantCulture), PersistentArchiveFactory.toJson(pair.Value));
			}
			return json;
		}

		public void fromJson(JsonObject _json)
		{
			foreach (KeyValuePair<string, JsonValue> pair in _json)
			{
				values[int.Parse(pair.Key, CultureInfo.InvariantCulture)] = PersistentArchiveFactory.fromJson(pair.Value);
			}
		}

		public static implicit operator JsonValue(ArchiveContainer value) { return new JsonValue(value.toJson()); }
		public static implicit operator ArchiveContainer(JsonValue value) { ArchiveContainer v = new ArchiveContainer(); v.fromJson(value.Object); return v; }
	}
}
