/*
 * Stim event carrying a target position and a direction.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public class VortexWindStim : StimEvent
    {
        public Vector2 targetPos;
        public Vector2 dir;
    }
}
