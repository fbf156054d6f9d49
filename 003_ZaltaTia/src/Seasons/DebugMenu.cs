/*
 * Awake runs dummy_Awake and then deactivates the game object, so every debug menu starts hidden.
 */
using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
    public abstract class DebugMenu : ZaltaTia.BaseMonoBehaviour
    {
        protected override void Awake()
        {
            dummy_Awake();
            gameObject.SetActive(false);
        }
    }
}
