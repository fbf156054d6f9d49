/*
 * A list of JSON values that renders as an array; ToString wraps it in a JsonValue, whose write
 * calls back into write here.
 */
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.Json
{
	/// <summary>
	/// A JSON array: an ordered list of values.
	/// </summary>
	public class JsonArray : List<JsonValue>
	{
		public override string ToString()
		{
			return new JsonValue(this).ToString();
		}

		internal void write(StringBuilder _builder, bool _pretty, int _depth)
		{
			_builder.Append('[');
			for (int i = 0; i < Count; i++)
			{
				if (i > 0)
				{
					_builder.Append(',');
				}
				JsonValue.newLine(_builder, _pretty, _depth + 1);
				if (this[i] is null)
				{
					_builder.Append("null");
				}
				else
				{
					this[i].write(_builder, _pretty, _depth + 1);
				}
			}
			// An empty array gets no line break, so pretty output stays [].
			if (Count > 0)
			{
				JsonValue.newLine(_builder, _pretty, _depth);
			}
			_builder.Append(']');
		}
	}
}
