using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Reveals a subtitle progressively: percentToDisplay (0 to 1) is the part of the text shown.
    /// </summary>
    public abstract class SubtitleMeshModifier : BaseMonoBehaviour
    {
        private float m_percentToDisplay = 1;

        public float percentToDisplay
        {
            get { return m_percentToDisplay; }
            set { m_percentToDisplay = Mathf.Clamp01(value); }
        }
    }
}
