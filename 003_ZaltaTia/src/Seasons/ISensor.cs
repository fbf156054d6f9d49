using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Owner of a sensor fixture. Events about the sensor go to messageRoot.
    /// </summary>
    public interface ISensor
    {
        GameObject messageRoot { get; }
    }
}
