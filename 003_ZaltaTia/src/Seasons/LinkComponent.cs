using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Relays events to the objects it links, in order.
    /// </summary>
    public abstract class LinkComponent : BaseMonoBehaviour
    {
        public GameObject[] links;

        public void sendEvent(EventData _event)
        {
            foreach (var link in links)
            {
                if (link)
                    link.sendEvent(_event);
            }
        }
    }
}
