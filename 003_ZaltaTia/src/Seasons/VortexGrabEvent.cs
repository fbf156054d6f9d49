/*
 * Defines an event payload that carries a reference to a PlayerVortex.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public class VortexGrabEvent : EventData
{
    public PlayerVortex vortex;
}

} // namespace ZaltaTia.Seasons
