using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Puts a crawler inside a ground spawner. castPosition is the spawn point the crawler looks
    /// for the floor from.
    /// </summary>
    public class CrawlerInGroundSpawnerEvent : EventData
    {
        public Vector3 castPosition;
    }
}
