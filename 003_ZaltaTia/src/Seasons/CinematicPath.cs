/*
 * Converts positions along a chain of ribbon paths between the ribbon's local space and world
 * space, using this component's transform and the ribbon it inherits. Parts link forward through
 * next, and each part's Awake writes its own prev into the part after it, so prev is valid only
 * after the preceding part's Awake has run.
 */
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public abstract class CinematicPath : RibbonComponent
{
    public  CinematicPath   next;
    public  CinematicPath   prev { get; private set; }

    /// Returns the last part of the chain, starting at 'this'.
    public CinematicPath getLastPart()
    {
        var cur = this;
        // This uses Unity's object-to-bool test, so a destroyed next part ends the walk just as
        // null does.
        while (cur.next)
            cur = cur.next;
        return cur;
    }

    protected override void Awake()
    {
        dummy_Awake();

        // A part that no other part points at keeps prev null.
        if (next)
            next.prev = this;
    }

    public Vector2 getWorldPos2dAtDistance(float _distance)
    {
        // Out-of-range distances stick to the ends, so -3 gives the start point and totalLength +
        // 5 gives the end point.
        float d = Mathf.Clamp(_distance, 0, ribbon.totalLength);
        return (Vector2)transform.TransformPoint(ribbon.getPosAtDistance(d));
    }

    public Vector2 getWorldDir2dAtDistance(float _distance)
    {
        float d = Mathf.Clamp(_distance, 0, ribbon.totalLength);
        return (Vector2)transform.TransformVector(ribbon.getDirAtDistance(d));
    }

    /// The returned angle is offset by -pi/2 from the path direction.
    public void getWorldPos2dAngleAtDistance(float _distance, out Vector2 _pos, out Angle _angle)
    {
        Vector3 pos, dir;
        ribbon.getPosDirAtDistance(_distance, out pos, out dir);
        _pos = (Vector2)transform.TransformPoint(pos);
        _angle = Angle.fromDirection((Vector2)transform.TransformVector(dir)) - Angle.piBy2;
    }

    public void getWorldPosDirAtDistance(float _distance, out Vector3 _pos, out Vector3 _dir)
    {
        ribbon.getPosDirAtDistance(_distance, out _pos, out _dir);
        _pos = transform.TransformPoint(_pos);
        _dir = transform.TransformVector(_dir);
    }

    public Vector3 getWorldPosAtDistance(float _distance)
    {
        Vector3 pos, dir;
        ribbon.getPosDirAtDistance(_distance, out pos, out dir);
        return transform.TransformPoint(pos);
    }

    public void getPosAndDepthAtDistance(float _distance, out Vector2 _pos, out float _depth)
    {
        // The distance is passed to the ribbon as given, with no clamp; _pos keeps the world x and
        // y and _depth the world z.
        var p = transform.TransformPoint(ribbon.getPosAtDistance(_distance));
        _pos = p;
        _depth = p.z;
    }

    public float getClosestDistance(Vector2 _position)
    {
        // The 2D point becomes a Vector3 with z = 0 before it enters ribbon space, and the closest
        // edge and its parameter are then turned back into a distance along the ribbon.
        var p = transform.InverseTransformPoint(_position);
        var r = ribbon.getClosestPoint(p);
        return ribbon.getDistanceAtEdgeT(r.index, r.edgeT);
    }
}
}
