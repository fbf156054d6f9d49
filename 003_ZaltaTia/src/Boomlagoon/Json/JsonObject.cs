/*
 * Stores a JSON object as a key list for order and a dictionary for lookup. The indexer setter
 * keeps both in step, so enumeration and write follow first-insertion order. Parse runs the
 * JsonValue parser once and rejects any other value or trailing text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.Json
{
	/// <summary>
	/// A JSON object: string keys mapped to values, written back in insertion order.
	/// </summary>
	public class JsonObject : IEnumerable<KeyValuePair<string, JsonValue>>
	{
		/// <summary>
		/// Each key appears once, in the order it was first set; values holds exactly these keys.
		/// </summary>
		private readonly List<string> keys = new List<string>();
		private readonly Dictionary<string, JsonValue> values = new Dictionary<string, JsonValue>();

		public int Count { get { return keys.Count; } }

		public JsonValue this[string _key]
		{
			get
			{
				JsonValue value;
				// A missing key leaves value null, so the getter returns null instead of throwing.
				values.TryGetValue(_key, out value);
				return value;
			}
			set
			{
				// Setting an existing key replaces its value but keeps its place: setting a, b,
				// then a again still writes a before b.
				if (!values.ContainsKey(_key))
				{
					keys.Add(_key);
				}
				values[_key] = value;
			}
		}

		public void Add(string _key, JsonValue _value)
		{
			this[_key] = _value;
		}

		public bool ContainsKey(string _key)
		{
			return values.ContainsKey(_key);
		}

		public bool TryGetValue(string _key, out JsonValue _value)
		{
			return values.TryGetValue(_key, out _value);
		}

		public string GetString(string _key)
		{
			JsonValue value = this[_key];
			return value is null ? null : value.Str;
		}

		public double GetNumber(string _key)
		{
			JsonValue value = this[_key];
			// A missing key gives NaN, distinct from zero; a present value that is not a number
			// gives its default Number, 0.
			return value is null ? double.NaN : value.Number;
		}

		/// <summary>
		/// Parses a JSON object text. Malformed text, or text that is not an object, throws a
		/// FormatException.
		/// </summary>
		public static JsonObject Parse(string _text)
		{
			int index = 0;
			JsonValue value = JsonValue.parse(_text, ref index);
			JsonValue.skipSpaces(_text, ref index);
			// Trailing whitespace is skipped first, so only other text fails: for "{} x" parsing
			// stops at index 3 of length 4 and throws.
			if (value.Type != JsonValueType.Object || index != _text.Length)
			{
				throw new FormatException("JSON: the text is not one object");
			}
			return value.Object;
		}

		public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
		{
			foreach (string key in keys)
			{
				yield return new KeyValuePair<string, JsonValue>(key, values[key]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			return ToString(false);
		}

		public string ToString(bool _pretty)
		{
			return new JsonValue(this).ToString(_pretty);
		}

		internal void write(StringBuilder _builder, bool _pretty, int _depth)
		{
			_builder.Append('{');
			for (int i = 0; i < keys.Count; i++)
			{
				if (i > 0)
				{
					_builder.Append(',');
				}
				JsonValue.newLine(_builder, _pretty, _depth + 1);
				JsonValue.writeString(_builder, keys[i]);
				_builder.Append(_pretty ? ": " : ":");
				JsonValue value = values[keys[i]];
				if (value is null)
				{
					_builder.Append("null");
				}
				else
				{
					value.write(_builder, _pretty, _depth + 1);
				}
			}
			if (keys.Count > 0)
			{
				JsonValue.newLine(_builder, _pretty, _depth);
			}
			_builder.Append('}');
		}
	}
}
