/*
 * A serializable EventData that carries a single public flag, takeQuery.
 */
using System;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public class AttractionEndQuery : EventData
	{
		public bool takeQuery;
	}
}
