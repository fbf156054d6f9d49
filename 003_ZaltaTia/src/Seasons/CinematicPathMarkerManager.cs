/*
 * Keeps a static list of enabled CinematicPathMarker objects, filled and emptied by their OnEnable
 * and OnDisable, and finds one by marker type and season mask.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public static class CinematicPathMarkerManager
{
    //*************************************************************************
    // dynamic database creation
     
    static List<CinematicPathMarker> registeredMarker = new List<CinematicPathMarker>();


    public static void register(CinematicPathMarker _marker)
    {
        registeredMarker.addOnce(_marker);
    }

    public static void unregister(CinematicPathMarker _marker)
    {
        registeredMarker.Remove(_marker);
    }

    //*************************************************************************
    // Manager interface

    public static CinematicPathMarker fromMarker(CinematicPathMarkerType _markerType, SeasonMask _seasonMask)
    {
        // Both masks go through toPositiveMask before they are compared; the first match in
        // registration order wins, and null means that no enabled marker matches.
        var mask = _seasonMask.toPositiveMask();
        foreach (var marker in registeredMarker)
        {
            if ((marker.type == _markerType) && (marker.seasonMask.toPositiveMask() == mask))
                return marker;
        }
        return null;
    }
}
}
