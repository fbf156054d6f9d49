using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// The link drawn between a dream nest and its hub indicator.
    /// </summary>
    public abstract class DreamNestHubIndicatorLink : BaseMonoBehaviour
    {
        public GameObject[] visuals;

        public void setActive(bool _active)
        {
            foreach (var visual in visuals)
            {
                if (visual)
                    visual.SetActive(_active);
            }
        }
    }
}
