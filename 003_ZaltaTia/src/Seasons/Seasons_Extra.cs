/*
 * Defines event payloads for eel sequences: a query the activator may refuse (accepted by
 * default), launch parameters for an expulsion, and situation step or reset requests.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public class EelExpulseQuery : EventData
{
    public bool acceptQuery = true;
}

public class EelExpulseEvent : EventData
{
    public Vector2 position;
    public Vector2 impulseDirection;
    public float impulseSpeed;
    public bool allowAirControl;
    public PhysicsCurveContext curveType;
}

public class EelSituationStepEvent : EventData
{
    public bool isReset;
    public int step;
}

}
