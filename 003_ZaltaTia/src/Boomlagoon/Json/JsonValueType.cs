/*
 * Lists the kinds of value a JSON node can hold, null included.
 */
using System;

namespace Boomlagoon.Json
{
	public enum JsonValueType
	{
		Boolean,
		Number,
		String,
		Object,
		Array,
		Null	
	}
}
