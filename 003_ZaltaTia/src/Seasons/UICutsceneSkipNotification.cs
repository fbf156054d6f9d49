using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Shows how long the skip button has been held, as progress from 0 to 1; hidden at 0.
    /// </summary>
    public abstract class UICutsceneSkipNotification : BaseMonoBehaviour
    {
        public GameObject root;

        private float m_progress;

        public float progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                if (root)
                    root.SetActive(m_progress > 0);
            }
        }
    }
}
