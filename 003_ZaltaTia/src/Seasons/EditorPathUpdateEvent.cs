/*
 * An event type with no data of its own, derived from EventData.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
public class EditorPathUpdateEvent : EventData
{
}
}
