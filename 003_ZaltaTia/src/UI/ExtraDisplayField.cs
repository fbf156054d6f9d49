using System;
using UnityEngine;
using UnityEngine.UI;



namespace ZaltaTia.UI
{
    /// <summary>
    /// Browses the extra contents, one at a time. An entry opens once the flower count given to
    /// init reaches its requirement; a locked entry shows the lock and the count still missing.
    /// </summary>
    public abstract class ExtraDisplayField : BaseField
    {
        [Serializable]
        public class Entry
        {
            public GameObject content;
            public int requiredFlowerCount;
        }
        [SerializeField] Selectable m_field;
        [SerializeField] Entry[] m_entries;
        [SerializeField] GameObject m_locked;
        [SerializeField] Text m_counter;
        int flowerCount;
        int index;
        protected override Selectable field { get { return m_field; } }
        public void init(int _flowerCount)
        {
            flowerCount = _flowerCount;
            index = 0;
            sync();
        }
        /// <summary>
        /// Steps to the next entry, or the previous one, wrapping at both ends.
        /// </summary>
        public void next(bool _forward)
        {
            index = (index + (_forward ? 1 : m_entries.Length - 1)) % m_entries.Length;
            sync();
        }
        public override void sync()
        {
            var entry = m_entries[index];
            bool unlocked = flowerCount >= entry.requiredFlowerCount;
            for (int i = 0; i < m_entries.Length; i++)
            {
                m_entries[i].content.SetActive(unlocked && i == index);
            }
            m_locked.SetActive(!unlocked);
            m_counter.text = Mathf.Min(flowerCount, entry.requiredFlowerCount) + " / " + entry.requiredFlowerCount;
        }
    }
}
