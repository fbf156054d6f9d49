using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Registers the cutscene under id while enabled. Disabling removes that id even if another
    /// identifier has since replaced it.
    /// </summary>
    public abstract class CutsceneIdentifier : BaseMonoBehaviour
    {
        [Interface(typeof(ICutscene), ObjectRefType.SceneObject)]
        public MonoBehaviour m_cutscene;
        public ICutscene cutscene { get { return (ICutscene)m_cutscene; } }
        public CutsceneId id;

        protected override void OnEnable()
        {
            base.OnEnable();
            Manager.cutscene.register(this);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            Manager.cutscene.unregister(this);
        }
    }
}
