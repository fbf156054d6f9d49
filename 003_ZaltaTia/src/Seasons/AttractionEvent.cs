/*
 * A serializable EventData that holds a target Transform, a two-value state and a two-value kind.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public class AttractionEvent : EventData
	{
		public enum State
		{
			Start,
			Cancel,
		}
		public enum Type
		{
			Eat,
			Land,
		}

		public Transform attractionPoint;

		public State state;
		public Type type;
	}
}
