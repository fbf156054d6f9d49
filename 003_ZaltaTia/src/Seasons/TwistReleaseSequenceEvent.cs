/*
 * Event payload that hands a spline, a twist-releasable target and two sorting-order transforms to
 * the receiver.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public class TwistReleaseSequenceEvent : EventData
    {
        public Spline spline;
        public ITwistReleasable releasable;
        public Transform frontSortingOrder;
        public Transform backSortingOrder;
    }
}
