using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Gives particle feedbacks the plane their particles collide with.
    /// </summary>
    public class FeedbackCollisionPlaneEvent : EventData
    {
        public Transform collisionPlane;
    }
}
