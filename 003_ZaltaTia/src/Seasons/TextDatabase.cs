using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The texts of one language, or the voice lines of one voice language, by text id. An id
    /// missing from the table gives an invalid entry whose only line is the id itself.
    /// </summary>
    public abstract class TextDatabase : BaseScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string id;
            public string[] lines = new string[0];

            /// <summary>
            /// Voice entries: the clip, its length in seconds and the time each line appears.
            /// </summary>
            public AudioClip audioClip;
            public float duration;
            public float[] appearTimes;

            [NonSerialized] internal bool missing;

            public bool isValid { get { return !missing; } }
        }

        public Entry[] entries = new Entry[0];

        private Dictionary<string, Entry> entryById;

        public Entry getEntry(string _id)
        {
            if (entryById == null)
            {
                entryById = new Dictionary<string, Entry>();
                foreach (Entry e in entries)
                {
                    entryById[e.id] = e;
                }
            }

            Entry entry;
            if (entryById.TryGetValue(_id, out entry))
            {
                return entry;
            }

            return new Entry { id = _id, lines = new[] { _id }, missing = true };
        }
    }
}
