/*
 * An empty serializable EventData subclass; its type alone is the message.
 */
using System;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public class AttractionEndEvent : EventData
	{
	}
}
