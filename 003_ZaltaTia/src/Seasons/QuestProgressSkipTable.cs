using System;
using System.Collections.Generic;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Debug table of ready-made saves, grouped under a path, that the title menu offers as
	/// "skip to" entries.
	/// </summary>
	public abstract class QuestProgressSkipTable : BaseScriptableObject
	{
		[Serializable]
		public class Skip
		{
			public string name;
			public GameSave save;
		}

		[Serializable]
		public class Group
		{
			public string path;
			[Flatten(false)]
			public Skip[] skips = new Skip[0];
		}

		[Flatten(false)]
		public Group[] skipGroups = new Group[0];

		public IEnumerable<Group> groups { get { return skipGroups; } }
	}
}
