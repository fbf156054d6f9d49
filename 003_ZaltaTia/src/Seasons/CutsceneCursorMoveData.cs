/*
 * Serializable settings for moving an object along a CinematicPath during a cutscene: the path and
 * the movable to use, how progress is eased, which markers may supply them, and whether the move
 * runs between two path markers or over a range of the path.
 */
using System;
using UnityEngine;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;

namespace ZaltaTia.Seasons
{
[Serializable]
public class CutsceneCursorMoveData
{
    public enum MoveProgressEase
    {
        SmoothInOut,
        Linear,
        /// <summary>
        /// This alias has the same value as SmoothInOut, so the two names can be used
        /// interchangeably.
        /// </summary>
        EaseInOut = SmoothInOut,
    }

    public enum MovableMarkerType
    {
        Invalid,
        SeasonSpirit,
    }

    [Header("PATH AND MOVABLE REFS")]
    public  CinematicPath           path;
    [Interface(typeof(ICutsceneCursorMove))]
    public  MonoBehaviour           m_movable;
    public  MoveProgressEase        moveProgressEasing = MoveProgressEase.SmoothInOut;

    /// <summary>
    /// This casts the serialized MonoBehaviour; a component that does not implement
    /// ICutsceneCursorMove throws InvalidCastException here, and null stays null.
    /// </summary>
    public ICutsceneCursorMove      moveable                        { get { return (ICutsceneCursorMove)m_movable; } }

    [Header("AUTO REFS")]
    public  MovableMarkerType       autoReferenceMovableFromMarker = MovableMarkerType.Invalid;
    public  CinematicPathMarkerType autoReferencePathFromMarker;
    public  CutsceneCursorMoveContextMask contextMask;

    [Header("BEGIN END MOVE")]
    public  bool                    usePathMarker = false;
    [DependsOn("usePathMarker", DependsOnAttribute.Mode.Show, false, false)]
    public  CinematicPathMarkerType markerBegin;
    [DependsOn("usePathMarker", DependsOnAttribute.Mode.Show, false, false)]
    public  CinematicPathMarkerType markerEnd;
    [DependsOn("usePathMarker", DependsOnAttribute.Mode.Show, false, false)]
    public  SeasonMask              markerSeason;
    [DependsOn("usePathMarker", DependsOnAttribute.Mode.Show, true, false)]
    public  Swing.FloatRange        moveRange = new FloatRange(0,1);
};
}
