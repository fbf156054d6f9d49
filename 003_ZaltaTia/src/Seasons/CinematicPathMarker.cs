/*
 * A marker that can be looked up by type and season mask, and that reports where it lies along its
 * cinematic path; it stays registered with CinematicPathMarkerManager only while it is enabled.
 */
using UnityEngine;

using Swing.Geometry;

namespace ZaltaTia.Seasons
{
public abstract class CinematicPathMarker : ZaltaTia.BaseMonoBehaviour
{
    public  CinematicPathMarkerType type;
    public  SeasonMask              seasonMask;
    public  CinematicPath           cinematicPath;

    // public interface
    public float getNearestCursorOnPath()
    {
        if (!cinematicPath)
            return 0;

        var d = cinematicPath.getClosestDistance(transform.position2d());
        // The result is normalized: a marker nearest to distance 5 on a path of length 20 returns
        // 0.25.
        return d / cinematicPath.ribbon.totalLength;
    }

    /////////////////////////

    protected override void OnEnable()
    {
        dummy_OnEnable();
        CinematicPathMarkerManager.register(this);
    }

    protected override void OnDisable()
    {
        dummy_OnDisable();
        CinematicPathMarkerManager.unregister(this);
    }
}
}
