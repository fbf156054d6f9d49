/*
 * A ribbon whose visible end, the last tipDeformationLength before totalLength * lengthCursor, is
 * replaced by a cubic Bezier that bends toward world up. The Bezier is rebuilt whenever nodes are
 * updated or the length cursor moves. Every position, tangent, direction, normal and baked-point
 * query first asks isTipPart whether its distance falls in the tip, and answers from the Bezier
 * there and from the base spline elsewhere. Only 2D curves are supported.
 */
using System;
using Swing;
using ZaltaTia;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    using Ribbon = Swing.Geometry.Ribbon;

    public abstract class MushroomRibbon : Ribbon
    {
        public float tipDeformationLength = 1;
        [Range(0, 1)]
        public float tipPositionInfluence = 0.5f;
        [Range(0, 1)]
        public float tipRotationInfluence = 0.5f;
        Bezier43 tipBezier;
        protected override void updateNodes()
        {
            base.updateNodes();
            computeTipBezier();
        }
        protected override void onLengthCursorChange()
        {
            base.onLengthCursorChange();
            computeTipBezier();
        }
        void computeTipBezier()
        {
            // The tip runs from endDist - tipDeformationLength to endDist, and p0 and p1 sample
            // the base curve at those two distances.
            float endDist = totalLength * lengthCursor;

            BezierPoint43Scaled p0 = atInternal(endDist - tipDeformationLength);
            BezierPoint43Scaled p1 = atInternal(endDist);

            Vector3 pos0 = p0.pos;
            Vector3 dir0 = p0.dir;
            Vector3 pos1 = p1.pos;
            Vector3 dir1 = p1.dir;

            Vector2 up = Vector2.up;
            Angle angle = Angle.betweenDirections(dir1, up);
            // This is 0 when the tip already points up and 1 when it points straight down; a
            // horizontal tip gives 0.5.
            float angleInfluence = Mathf.Abs(angle.rad / Mathf.PI);

            float dist;
            Vector3 p0p1 = (pos1 - pos0).normalized(out dist);

            // The tip end is swung toward up about p0 while keeping the chord length; with a
            // horizontal tip and tipPositionInfluence 0.5 the blend factor is 0.25.
            pos1 = pos0 + (Vector3)Vector2Ext.lerpDirection(p0p1, up, angleInfluence * tipPositionInfluence) * dist;
            // The end direction blends toward up by at least angleInfluence, and
            // tipRotationInfluence raises that toward 1; for example 0.5 and 0.5 give 0.75.
            dir1 = Vector2Ext.lerpDirection(dir1, up, Mathf.Lerp(angleInfluence, 1, tipRotationInfluence));
            // Control points sit half the chord length along the start and end directions, so the
            // tip leaves p0 in the base curve's own direction.
            tipBezier = new Bezier43(pos0,
                                     pos0 + dir0 * dist * 0.5f,
                                     pos1 - dir1 * dist * 0.5f,
                                     pos1
                                     );
        }

        bool isTipPart(float _distance, out float _tipT)
        {
            float endDist = totalLength * lengthCursor;
            // Example: totalLength 10, lengthCursor 0.8 and tipDeformationLength 1 put the tip
            // between 7 and 8, and distance 7.5 gives _tipT 0.5.
            if (_distance < endDist - tipDeformationLength)
            {
                _tipT = 0;
                return false;
            }
            _tipT = (_distance - (endDist - tipDeformationLength)) / tipDeformationLength;
            return true;
        }

        override internal Vector3 internal_getPos(SplinePoint _point)
        {
            float tipT;
            if (!isTipPart(_point.curveDist, out tipT))
                return base.internal_getPos(_point);
            return tipBezier.getPos(tipT);
        }

        override internal Vector3 internal_getTan(SplinePoint _point)
        {
            float tipT;
            if (!isTipPart(_point.curveDist, out tipT))
                return base.internal_getTan(_point);
            return tipBezier.getTan(tipT);
        }

        override internal Vector3 internal_getDir(SplinePoint _point)
        {
            float tipT;
            if (!isTipPart(_point.curveDist, out tipT))
                return base.internal_getDir(_point);
            return tipBezier.getDir(tipT);
        }

        override internal Vector3 internal_getNormal(SplinePoint _point)
        {
            float tipT;
            if (!isTipPart(_point.curveDist, out tipT))
                return base.internal_getNormal(_point);
            return tipBezier.getNormal(tipT);
        }
        override public SplinePointBaked atDistanceBaked(float _distance, float _uvDistOffset, bool _use3dNormals = false)
        {
            if (_use3dNormals)
                throw new NotSupportedException("MushroomRibbon doesn't support 3D curves");


            float tipT;
            if (!isTipPart(_distance, out tipT))
                return base.atDistanceBaked(_distance, _uvDistOffset, _use3dNormals);

            // The tip point is built from the Bezier: right follows its direction, up is
            // perpendicular to that, forward stays +Z and scale is 1.
            SplinePointBaked point = new SplinePointBaked();
            point.pos = tipBezier.getPos(tipT);
            point.right = tipBezier.getDir(tipT);
            point.up = point.right.perpendicular();
            point.forward = Vector3.forward;
            // UV distance still comes from the base curve, so texture distance along the tip
            // follows the underlying spline.
            point.uvDist = atInternal(_distance + _uvDistOffset).scaledCurveDist;
            point.scale = 1;
            // Edge index and t come from the base curve, which keeps per-edge lookups such as
            // Ribbon.getTween's tween nodes on the same edges.
            getEdgeTAtDistance(_distance, out point.edgeIndex, out point.edgeT);
            return point;
        }
    }
}
