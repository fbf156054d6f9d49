using UnityEngine;
using ZaltaTia.Seasons;

/// <summary>
/// Sent by triggers to the objects they notify. activator is the object that entered or left the
/// trigger.
/// </summary>
public class TriggerData : EventData
{
    /// <summary>
    /// Stick states convert to these by number (StickTrigger), so Enter and Exit keep the values of
    /// StickEvent.State. A touch, like an activation, is reported as an enter.
    /// </summary>
    public enum State
    {
        Enter = 0,
        Exit = 1,
        BeginTouch = Enter,
        activated = Enter,
    }

    public GameObject activator;
    public State state;

    internal override void clear()
    {
        base.clear();
        activator = null;
        state = State.Enter;
    }
}
