using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Skips the cutscene it points at.
    /// </summary>
    public abstract class CutsceneSkipHelper : BaseMonoBehaviour
    {
        [Interface(typeof(ICutscene))]
        public MonoBehaviour cutscene;

        public void skip()
        {
            ((ICutscene)cutscene).skip();
        }
    }
}
