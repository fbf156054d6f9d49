/*
 * Holds one JSON value tagged by Type, which says whether Str, Number, Boolean, Object or Array
 * carries it; the other properties keep their defaults. Implicit conversions build values from C#
 * and Unity types and read them back without checking Type. write renders recursively through
 * JsonObject and JsonArray, and parse reads text by recursive descent, sharing one index passed by
 * ref.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Boomlagoon.Json
{
	/// <summary>
	/// One JSON value of any kind. Numbers are doubles; ints, floats and enums are stored as
	/// numbers and cast back by the reader. Vectors are stored as objects with x, y (and z) keys.
	/// </summary>
	public class JsonValue
	{
		public JsonValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public bool Boolean { get; private set; }
		public JsonObject Object { get; private set; }
		public JsonArray Array { get; private set; }

		public JsonValue()
		{
			Type = JsonValueType.Null;
		}

		public JsonValue(string _str)
		{
			// A null string becomes a Null value, so write emits null rather than a quoted string.
			Type = _str == null ? JsonValueType.Null : JsonValueType.String;
			Str = _str;
		}

		public JsonValue(double _number)
		{
			Type = JsonValueType.Number;
			Number = _number;
		}

		public JsonValue(bool _boolean)
		{
			Type = JsonValueType.Boolean;
			Boolean = _boolean;
		}

		public JsonValue(JsonObject _object)
		{
			Type = _object == null ? JsonValueType.Null : JsonValueType.Object;
			Object = _object;
		}

		public JsonValue(JsonArray _array)
		{
			Type = _array == null ? JsonValueType.Null : JsonValueType.Array;
			Array = _array;
		}

		#region conversions

		public static implicit operator JsonValue(string _str) { return new JsonValue(_str); }
		public static implicit operator JsonValue(double _number) { return new JsonValue(_number); }
		public static implicit operator JsonValue(bool _boolean) { return new JsonValue(_boolean); }
		public static implicit operator JsonValue(JsonObject _object) { return new JsonValue(_object); }
		public static implicit operator JsonValue(JsonArray _array) { return new JsonValue(_array); }
		/// <summary>
		/// An enum is stored as its underlying number, e.g. a member with value 2 becomes 2.0.
		/// </summary>
		public static implicit operator JsonValue(Enum _enum) { return new JsonValue(Convert.ToDouble(_enum, CultureInfo.InvariantCulture)); }

		public static implicit operator JsonValue(Vector2 _vector)
		{
			// The initializer calls JsonObject.Add; each float widens to double and then converts
			// to JsonValue.
			return new JsonObject { { "x", _vector.x }, { "y", _vector.y } };
		}

		public static implicit operator JsonValue(Vector3 _vector)
		{
			return new JsonObject { { "x", _vector.x }, { "y", _vector.y }, { "z", _vector.z } };
		}

		/// <summary>
		/// Readers take the matching property without checking Type, so a mismatch gives the
		/// default: a string read as double gives 0, a number read as string gives null.
		/// </summary>
		public static implicit operator string(JsonValue _value) { return _value.Str; }
		public static implicit operator double(JsonValue _value) { return _value.Number; }
		public static implicit operator float(JsonValue _value) { return (float)_value.Number; }
		/// <summary>
		/// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public static implicit operator int(JsonValue _value) { return (int)_value.Number; }
		public static implicit operator bool(JsonValue _value) { return _value.Boolean; }

		public static implicit operator Vector2(JsonValue _value)
		{
			// A missing x or y reads as NaN, because GetNumber returns NaN for absent keys.
			return new Vector2((float)_value.Object.GetNumber("x"), (float)_value.Object.GetNumber("y"));
		}

		public static implicit operator Vector3(JsonValue _value)
		{
			return new Vector3((float)_value.Object.GetNumber("x"), (float)_value.Object.GetNumber("y"), (float)_value.Object.GetNumber("z"));
		}

		#endregion

		#region text

		public override string ToString()
		{
			return ToString(false);
		}

		public string ToString(bool _pretty)
		{
			var builder = new StringBuilder();
			write(builder, _pretty, 0);
			return builder.ToString();
		}

		internal void write(StringBuilder _builder, bool _pretty, int _depth)
		{
			switch (Type)
			{
				case JsonValueType.String: writeString(_builder, Str); break;
				// The R format gives text that parses back to the same double, with a dot
				// separator in every culture.
				case JsonValueType.Number: _builder.Append(Number.ToString("R", CultureInfo.InvariantCulture)); break;
				case JsonValueType.Boolean: _builder.Append(Boolean ? "true" : "false"); break;
				case JsonValueType.Object: Object.write(_builder, _pretty, _depth); break;
				case JsonValueType.Array: Array.write(_builder, _pretty, _depth); break;
				default: _builder.Append("null"); break;
			}
		}

		internal static void writeString(StringBuilder _builder, string _str)
		{
			_builder.Append('"');
			foreach (char c in _str)
			{
				switch (c)
				{
					case '"': _builder.Append("\\\""); break;
					case '\\': _builder.Append("\\\\"); break;
					case '\n': _builder.Append("\\n"); break;
					case '\r': _builder.Append("\\r"); break;
					case '\t': _builder.Append("\\t"); break;
					case '\b': _builder.Append("\\b"); break;
					case '\f': _builder.Append("\\f"); break;
					default:
						if (c < ' ')
						{
							_builder.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							_builder.Append(c);
						}
						break;
				}
			}
			_builder.Append('"');
		}

		internal static void newLine(StringBuilder _builder, bool _pretty, int _depth)
		{
			if (_pretty)
			{
				// Pretty mode puts each item on its own line, indented one tab per depth.
				_builder.Append('\n').Append('\t', _depth);
			}
		}

		#endregion

		#region parsing

		/// <summary>
		/// Reads one value of _text starting at _index and leaves _index after it. Malformed text
		/// throws a FormatException.
		/// </summary>
		internal static JsonValue parse(string _text, ref int _index)
		{
			skipSpaces(_text, ref _index);
			if (_index >= _text.Length)
			{
				throw new FormatException("JSON: unexpected end of text");
			}

			char c = _text[_index];
			if (c == '{')
			{
				var obj = new JsonObject();
				_index++;
				skipSpaces(_text, ref _index);
				// The empty object is handled first, since the loop always expects a key.
				if (peek(_text, _index) == '}')
				{
					_index++;
					return obj;
				}
				while (true)
				{
					skipSpaces(_text, ref _index);
					string key = parseString(_text, ref _index);
					skipSpaces(_text, ref _index);
					expect(_text, ref _index, ':');
					// Assigning through the indexer means a repeated key keeps its first position
					// but takes the last value.
					obj[key] = parse(_text, ref _index);
					skipSpaces(_text, ref _index);
					// A comma continues, and anything else must close the object; {"a":1,} fails
					// in parseString, which expects a quote but finds the brace.
					if (peek(_text, _index) == ',')
					{
						_index++;
						continue;
					}
					expect(_text, ref _index, '}');
					return obj;
				}
			}
			if (c == '[')
			{
				var array = new JsonArray();
				_index++;
				skipSpaces(_text, ref _index);
				// Likewise [1,] fails: the value after the comma starts with ], which the number
				// branch rejects.
				if (peek(_text, _index) == ']')
				{
					_index++;
					return array;
				}
				while (true)
				{
					array.Add(parse(_text, ref _index));
					skipSpaces(_text, ref _index);
					if (peek(_text, _index) == ',')
					{
						_index++;
						continue;
					}
					expect(_text, ref _index, ']');
					return array;
				}
			}
			if (c == '"')
			{
				return parseString(_text, ref _index);
			}
			// matchWord compares only the word's own characters, so "trueX" returns true with the
			// index on X, which the caller then rejects.
			if (matchWord(_text, ref _index, "true"))
			{
				return true;
			}
			if (matchWord(_text, ref _index, "false"))
			{
				return false;
			}
			if (matchWord(_text, ref _index, "null"))
			{
				return new JsonValue();
			}

			// A number is any run of sign, dot, exponent and digit characters handed to
			// double.TryParse, so "-1.5e2" gives -150, while an empty or rejected run such as
			// "1-2" throws.
			int start = _index;
			while (_index < _text.Length && "+-.eE0123456789".IndexOf(_text[_index]) >= 0)
			{
				_index++;
			}
			double number;
			if (!double.TryParse(_text.Substring(start, _index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				throw new FormatException("JSON: unexpected character at " + start);
			}
			return number;
		}

		private static string parseString(string _text, ref int _index)
		{
			expect(_text, ref _index, '"');
			var builder = new StringBuilder();
			while (_index < _text.Length)
			{
				char c = _text[_index++];
				if (c == '"')
				{
					return builder.ToString();
				}
				if (c != '\\')
				{
					builder.Append(c);
					continue;
				}
				if (_index >= _text.Length)
				{
					break;
				}
				char e = _text[_index++];
				switch (e)
				{
					case 'n': builder.Append('\n'); break;
					case 'r': builder.Append('\r'); break;
					case 't': builder.Append('\t'); break;
					case 'b': builder.Append('\b'); break;
					case 'f': builder.Append('\f'); break;
					case 'u':
						if (_index + 4 > _text.Length)
						{
							throw new FormatException("JSON: bad escape at " + _index);
						}
						// Four hex characters make one UTF-16 code unit, so a surrogate pair
						// arrives as two escapes; non-hex characters make int.Parse throw a
						// FormatException.
						builder.Append((char)int.Parse(_text.Substring(_index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						_index += 4;
						break;
					// Any other escaped character stands for itself, covering \", \\ and \/.
					default: builder.Append(e); break;
				}
			}
			throw new FormatException("JSON: unterminated string");
		}

		internal static void skipSpaces(string _text, ref int _index)
		{
			while (_index < _text.Length && char.IsWhiteSpace(_text[_index]))
			{
				_index++;
			}
		}

		private static char peek(string _text, int _index)
		{
			// Past the end peek returns '\0', which matches no expected character, so expect
			// throws rather than indexing out of range.
			return _index < _text.Length ? _text[_index] : '\0';
		}

		private static void expect(string _text, ref int _index, char _c)
		{
			if (peek(_text, _index) != _c)
			{
				throw new FormatException("JSON: '" + _c + "' expected at " + _index);
			}
			_index++;
		}

		private static bool matchWord(string _text, ref int _index, string _word)
		{
			if (string.CompareOrdinal(_text, _index, _word, 0, _word.Length) != 0)
			{
				return false;
			}
			_index += _word.Length;
			return true;
		}

		#endregion
	}
}
