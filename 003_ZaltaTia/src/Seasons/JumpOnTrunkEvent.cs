/*
 * Event data naming a target transform and a breakable trunk.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
    public class JumpOnTrunkEvent : EventData {
        public Transform target;
        public BreakableTrunk targetTrunk;
    }
}
