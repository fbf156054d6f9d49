/*
 * Deactivates its own GameObject during Awake, so it starts hidden.
 */
using UnityEngine;
namespace ZaltaTia.Seasons
{
    public abstract class UIQAInfo : BaseMonoBehaviour
    {
        protected override void Awake()
        {
            base.Awake();

            gameObject.SetActive(false);
        }
    }
}
