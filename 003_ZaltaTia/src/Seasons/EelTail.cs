/*
 * Makes a tail end that launches whoever touches its trigger. When the tail is fully shown, it
 * asks the activator through EelExpulseQuery whether it accepts. If it does, it sends an
 * EelExpulseEvent with the launch origin, direction, speed and curve settings. It also records the
 * frame of each launch, so sequences can poll expulseThisFrame.
 */
using System;
using Swing;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public abstract class EelTail : EelPart
    , IEventListener<TriggerData>
{
    [Serializable]
    public struct ExpulseData
    {
        public Angle angle;
        public float impulseSpeed;
        public bool allowAirControl;
        public bool mirrored;
        public Transform origin;
        public PhysicsCurveContext curveType;

        /// <summary>
        /// Mirrored direction uses pi minus the angle. For example, an angle of pi/6 becomes 5pi/6.
        /// </summary>
        public Vector2 getImpulseDir()
        {
            if (mirrored)
            {
                return (Angle.pi - angle).toDirection();
            }

            return angle.toDirection();
        }
    }

    public ExpulseData expulseData;
    public Trigger expulseTrigger;

    //=================================================
    private int lastExpulseFrame = 0;

    //=================================================
    void IEventListener<TriggerData>.onEvent(TriggerData _data)
    {
        // Launches only when the cursor is within 0.1 of the end value, so a hidden or
        // still-moving tail ignores its trigger.
        if (!followPath.cursor.approx(followData.getCursorEnd(followPath), 0.1f))
        {
            return;
        }

        var evtQuery = new EelExpulseQuery();
        _data.activator.sendEvent(evtQuery);

        if (evtQuery.acceptQuery)
        {
            var evt = new EelExpulseEvent();
            evt.sender = this;

            // Falls back to the tail's own transform when no origin is set.
            Transform origin = expulseData.origin ? expulseData.origin : transform;
            evt.position = origin.position;
            evt.curveType = expulseData.curveType;
            evt.impulseDirection = expulseData.getImpulseDir();
            evt.impulseSpeed = expulseData.impulseSpeed;
            evt.allowAirControl = expulseData.allowAirControl;

            _data.activator.sendEvent(evt);
            lastExpulseFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// Matches only during the same frame as the last launch, so callers must check every frame.
    /// </summary>
    public bool expulseThisFrame()
    {
        return lastExpulseFrame == Time.frameCount;
    }

}

}
