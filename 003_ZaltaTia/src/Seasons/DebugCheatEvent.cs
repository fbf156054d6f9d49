using UnityEngine;
namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Event called by the YapDebugCheat fusing sequence. 
    /// </summary>
    public class DebugCheatEvent : EventData
    {

    }
}
