/*
 * Models one edge of a Farseer chain fixture for a character stuck to it. It holds the edge's
 * endpoints, direction, normal, angle and floor/wall/ceiling type, plus a Corner record for each
 * neighbouring edge that classifies the join as hill, bowl, colinear or end of chain. update reads
 * the chain and fills prev and next. An open end or a ledge corner may then be welded through
 * EdgeWeldUtility to a nearby edge of another chain. moveAlong walks a signed distance across
 * straight runs and around hill corners at an extrusion radius, reinitialising this same instance
 * on each neighbour. Each corner it crosses is reported to a callback that can stop the walk.
 */
using System;
using System.Linq;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Unity;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Swing.Farseer.Stick
{
    using GameMaterial = ZaltaTia.Seasons.GameMaterial;

    public class StickEdge
    {
        /// <summary>
        /// Describes the join between this edge and one neighbour. exists stays false for an open
        /// or chain-end neighbour unless a weld succeeds, and a weld can replace id and point with
        /// an edge from another fixture.
        /// </summary>
        public struct Corner
        {
            public bool exists;
            /// <summary>
            /// Neighbour edge; after a weld it can belong to a different fixture.
            /// </summary>
            public ChainEdge id;
            /// <summary>
            /// Shared vertex of the two edges, or the midpoint of the two welded vertices.
            /// </summary>
            public Vector2 point;
            public Vector2 dir;
            public Vector2 normal;
            public Angle edgeAngle; //the angle/direction wich would cause the player touch this edge if moving through it *while lying on the current edge*
            public EdgeType edgeType; //the type of edge this edge would be if this wa   the current edge the player was lying on, while falling down this edge :)
            public Angle cornerAngle; //the angle of the corner, relevant to the edge
            public EdgeCornerType cornerType;

            /// <summary>
            /// The caller sets exists before this runs. A missing neighbour becomes EndOfChain and
            /// copies this edge's dir and normal, so it reads as a straight continuation. _sign is
            /// -1 for prev and +1 for next, which flips the corner angle and cross product so hill
            /// and bowl mean the same thing at both ends.
            /// </summary>
            internal void update(StickEdge _edge, int _otherEdgeIndex, bool _forward, Vector2 _point, float _sign)
            {
                id = new ChainEdge(_edge.fixture, _otherEdgeIndex);
                point = _point;
                
                if (exists)
                {
                    update(_edge, _sign);
                }
                else
                {
                    cornerType = EdgeCornerType.EndOfChain;
                    dir = _edge.dir;
                    normal = _edge.normal;
                }
                
                if (tryWeld(_edge, _forward, _sign))
                    exists = true; //needs to be marked as existing after weld, if it isn't already
            }
            
            /// <summary>
            /// Recomputes the corner geometry from id. With sign applied, a cross of the two
            /// normals within 1e-6 of zero means parallel edges: Colinear when the normals agree
            /// and Bowl when they oppose. Otherwise a negative cross gives Bowl and a positive one
            /// Hill.
            /// </summary>
            private void update(StickEdge _edge, float _sign)
            {
                //get edge values
                dir = id.getDir();
                normal = dir.perpendicular();
                edgeAngle = Angle.fromVector(dir);
                
                //calculate corner angle only if the edge exists
                cornerAngle = Angle.getShortestDelta(edgeAngle, _edge.angle) * _sign;

                //calculate corner type
                edgeType = getEdgeType(id.fixture, id.index, edgeAngle);
                // E.g. a raw cross of 0.5 is Hill at the next corner (sign 1), but becomes -0.5
                // and Bowl at the prev corner.
                float angleCross = Vector2Ext.cross (_edge.normal, normal) * _sign;
                cornerType = angleCross.approx(0, 0.000001f) ?
                    Vector2.Dot(_edge.normal, normal) > 0 ? EdgeCornerType.Colinear : EdgeCornerType.Bowl :
                    angleCross < 0 ? EdgeCornerType.Bowl : EdgeCornerType.Hill;
            }
            
            /// <summary>
            /// Only a missing neighbour or a ledge corner may be replaced. On a successful cast the
            /// corner switches to the welded edge, its point moves to the midpoint of the two close
            /// vertices, and its geometry is recomputed against that edge, so it is no longer
            /// EndOfChain.
            /// </summary>
            private bool tryWeld(StickEdge _edge, bool _forward, float _sign)
            {
                //only weld if edge doesn't exist or is ledge corner
                if (!isEndOfChain && !isLedgeCorner)
                    return false;
                
                //weld if other fixture is on sensor point
                EdgeWeldResult result;
                if (false == EdgeWeldUtility.castWeldEdge(_edge, point, _forward, out result))
                    return false;
                
                id = result.edge;
                // E.g. vertices (1, 0) and (1.04, 0) give a corner point of (1.02, 0).
                point = (point + result.vertex) * 0.5f;
                update(_edge, _sign);
                
                return true;
            }
            
            public bool isHill
            {
                get { return cornerType == EdgeCornerType.Hill; }
            }
            
            public bool isBowl
            {
                get { return cornerType == EdgeCornerType.Bowl; }
            }
            
            public bool isColinear
            {
                get { return cornerType == EdgeCornerType.Colinear; }
            }
            
            public bool isEndOfChain
            {
                get { return cornerType == EdgeCornerType.EndOfChain; }
            }

            
            /// <summary>
            /// A ledge corner is a hill whose neighbouring edge counts as a wall; both welding and
            /// GrabEdgeUtility's ledge grab depend on it.
            /// </summary>
            public bool isLedgeCorner
            {
                get { return edgeType == EdgeType.Wall && cornerType == EdgeCornerType.Hill; }
            }
        }
        
        /// <summary>
        /// Called at each corner the walk crosses, and returning false stops the walk there. For
        /// EndOfChain the return value is ignored and the walk always stops.
        /// </summary>
        public delegate bool EdgeTransitionCallback(EdgeTransitionType _transitionType, EdgeProgress _edgeProgress, float _moveDistanceRemaining, bool _forward);

        /// <summary>
        /// E.g. an edge angle of 180° (π) fails the first two tests but is below 4π/3, so it is
        /// Ceiling; 345° fails all four tests and falls back to Floor.
        /// </summary>
        private static EdgeType getEdgeTypeInternal(Angle _angle)
        {
            float rad = _angle.wrapped2Pi.rad;
            
            //30º is the maximum angle to be considered "floor"
            if (rad < Mathf.PI / 6f)
                return EdgeType.Floor;
            
            //120º is the maximum angle to be considered "wall"
            if (rad < Mathf.PI * 2f / 3f)
                return EdgeType.Wall;
            
            //240º is the maximum angle to be considered "ceiling"
            if (rad < Mathf.PI * 4f / 3f)
                return EdgeType.Ceiling;
            
            //330º is the maximum angle to be considered "wall"
            if (rad < Mathf.PI * 11f / 6f)
                return EdgeType.Wall;
            
            //anything else is "floor"
            return EdgeType.Floor;
        }

        /// <summary>
        /// The fixture's owner must be an ICollider or the cast throws. A material flag can force
        /// any edge to count as Floor whatever its angle.
        /// </summary>
        private static bool forceFloor(Fixture _fixture, int _iEdge)
        {
            ICollider c = (ICollider) _fixture.owner;
            return c.getGameMaterial(_iEdge).forceFloor;
        }
        
        /// <summary>
        /// The overloads differ only in how the angle is obtained. forceFloor is checked first in
        /// each, so no angle is computed for a forced edge.
        /// </summary>
        public static EdgeType getEdgeType(Fixture _fixture, int _iEdge)
        {
            return forceFloor(_fixture, _iEdge) ? EdgeType.Floor : getEdgeTypeInternal(ChainEdge.getAngle(_fixture, _iEdge));
        }

        public static EdgeType getEdgeType(Fixture _fixture, int _iEdge, Angle _angle)
        {
            return forceFloor(_fixture, _iEdge) ? EdgeType.Floor : getEdgeTypeInternal(_angle);
        }
        
        public static EdgeType getEdgeType(Fixture _fixture, int _iEdge, Vector2 _direction)
        {
            return forceFloor(_fixture, _iEdge) ? EdgeType.Floor : getEdgeTypeInternal(_direction.toAngleFast());
        }

        /// <summary>
        /// Uses the angle between a reference up vector and the edge's up vector instead of the
        /// edge direction.
        /// </summary>
        public static EdgeType getEdgeType(Fixture _fixture, int _iEdge, Vector2 _referencialUp, Vector2 _edgeUp)
        {
            return forceFloor(_fixture, _iEdge) ? EdgeType.Floor : getEdgeTypeInternal(Angle.betweenDirections(_referencialUp, _edgeUp));
        }

        /// <summary>
        /// Compares indices only, so callers must check the fixture themselves, as EdgeWeldUtility
        /// does. Both stored neighbour indices count even when that neighbour doesn't exist: index
        /// 0 of an open chain still treats the last edge as a neighbour.
        /// </summary>
        internal bool isNeighbor(int _otherIndex)
        {
            return _otherIndex == index || _otherIndex == prevIndexInternal || _otherIndex == nextIndexInternal;
        }
        
        /// <summary>
        /// After a weld, prev.id or next.id can name another fixture, so a welded chain also counts
        /// as connected.
        /// </summary>
        public bool isConnectedToFixture(Fixture _fixture)
        {
            return _fixture == fixture || _fixture == prev.id.fixture || _fixture == next.id.fixture;
        }

        /// <summary>
        /// Sets fixture and index, then rebuilds every derived field and both corners through
        /// update.
        /// </summary>
        public void init(ChainEdge _chainEdge)
        {
            fixture = _chainEdge.fixture;
            index = _chainEdge.index;
            update();
        }
        
        public void init(Fixture _chainFixture, int _edgeIndex)
        {
            fixture = _chainFixture;
            index = _edgeIndex;
            update();
        }
        
        public void update()
        {
            // The fixture must hold a ChainShape, otherwise the cast throws.
            ChainShape chainShape = (ChainShape) fixture.Shape;
            //update edge member
            bool looping = chainShape.isLooping();
            chainShape.getEdgeVertices(index, out p0, out p1, fixture.Body);
            dir = (p1-p0).normalized(out length);
            normal = dir.perpendicular();
            angle = Angle.fromDirection(dir);
            // Type follows the same forceFloor rule as the static overloads.
            type = getEdgeType(fixture, index, angle);
            
            //update prev
            if (index > 0)
            {
                // For any edge after the first, the previous edge exists unless the fixture marks
                // it open.
                prevIndexInternal = index - 1;
                prev.exists = !fixture.isEdgeOpen(prevIndexInternal);
            }
            else
            {
                // The first edge wraps to the last index, but that edge exists only on a looping
                // chain. E.g. index 0 of a 4-edge loop has prev 3 and exists true; on an open
                // 4-edge chain prev is also 3 but exists is false, so the corner is EndOfChain
                // unless welded.
                prevIndexInternal = chainShape.getEdgeCount() - 1;
                prev.exists = looping && !fixture.isEdgeOpen(prevIndexInternal);
            }
            
            // The prev corner is measured at p0 with sign -1 and welds looking backward.
            prev.update(this, prevIndexInternal, false, p0, -1);

            //update next
            if (index < chainShape.getEdgeCount()-1)
            {
                nextIndexInternal = index + 1;
                next.exists = !fixture.isEdgeOpen(nextIndexInternal);
            }
            else
            {
                // The last edge wraps to index 0, under the same looping rule as prev.
                nextIndexInternal = 0;
                next.exists = looping && !fixture.isEdgeOpen(nextIndexInternal);
            }
            
            // The next corner is measured at p1 with sign +1 and welds looking forward.
            next.update(this, nextIndexInternal, true, p1, 1);
        }

        /// <summary>
        /// Becomes false once the body is disabled or the edge is opened, even though no field of
        /// this instance changes.
        /// </summary>
        public bool isValid
        {
            get { return fixture.Body.Enabled && !fixture.isEdgeOpen(index); }
        }
        
        /// <summary>
        /// Steps onto the neighbour after asserting it exists; since prev.id may be a welded edge,
        /// this can move onto another fixture.
        /// </summary>
        public void initPrev()
        {
            DebugExt.AssertException(prev.exists, "StickEdge has no previous edge");
            init(prev.id);
        }

        public void initNext()
        {
            DebugExt.AssertException(next.exists, "StickEdge has no next edge");
            init(next.id);
        }

        /// <summary>
        /// Leaves every field at its default, so init must run before any member that reads
        /// fixture.
        /// </summary>
        public StickEdge()
        {
        }
        public StickEdge(ChainEdge _chainEdge)
        {
            init(_chainEdge);
        }

        public StickEdge(Fixture _chainFixture, int _edgeIndex)
        {
            init(_chainFixture, _edgeIndex);
        }

        public StickEdge(StickEdge _original)
        {
            copyFrom(_original);
        }
        
        /// <summary>
        /// Corner is a struct, so prev and next are copied by value and later changes to one
        /// instance don't touch the other; fixture stays a shared reference.
        /// </summary>
        public void copyFrom(StickEdge _original)
        {
            fixture = _original.fixture;
            index = _original.index;
            p0 = _original.p0;
            p1 = _original.p1;
            dir = _original.dir;
            normal = _original.normal;
            length = _original.length;
            angle = _original.angle;
            type = _original.type;
            prev = _original.prev;
            next = _original.next;
            prevIndexInternal = _original.prevIndexInternal;
            nextIndexInternal = _original.nextIndexInternal;
        }

        /// <summary>
        /// Clears only the fixture and the neighbour ids; the other fields keep their old values
        /// until the next init.
        /// </summary>
        public void clear()
        {
            fixture = null;
            prev.id = new ChainEdge();
            next.id = new ChainEdge();
        }
        
        public Fixture fixture;
        public int index;
        public Vector2 p0;
        public Vector2 p1;
        public Vector2 dir;
        public Vector2 normal;
        public float length;
        public Angle angle;
        public EdgeType type;
        public Corner prev;
        public Corner next;
        /// <summary>
        /// Neighbour indices within this fixture. They are kept even when that neighbour is missing
        /// or the corner was welded elsewhere, and isNeighbor reads them.
        /// </summary>
        private int prevIndexInternal;
        private int nextIndexInternal;

        /// <summary>
        /// Linear progress gives a point between p0 and p1 with this edge's normal; e.g. linearT
        /// 0.25 on an edge from (0,0) to (4,0) gives (1,0). Angular progress pins the position at
        /// p1 and blends the normal from this edge's toward next's as angularT goes from 0 to 1,
        /// which rounds a hill.
        /// </summary>
        public void getPosNormal(EdgeProgress _progress, out Vector2 _pos, out Vector2 _normal)
        {
            if (_progress.isAngular == false)
            {
                _pos = Vector2.Lerp(p0, p1, _progress.linearT);
                _normal = normal;
                return;
            }

            DebugExt.Assert(next.isHill, "edge transition is not a hill!");
            _pos = p1;
            _normal = normal.lerpDirection(next.normal, _progress.angularT);
        }
        
        /// <summary>
        /// Projects the contact onto the edge. Within 0.01 of either end the result snaps to 0 or
        /// 1. Past the far end at a hill, angularT measures how far the contact normal has turned
        /// from this edge toward the next. E.g. length 4 and travel 1 give linearT 0.25, while
        /// travel 3.995 gives 1.
        /// </summary>
        public EdgeProgress getProgress(Vector2 _contactPoint, Vector2 _contactNormal)
        {
            EdgeProgress result;
            
            //compute the component of the vector (from prev vertex to the contact point) that projects onto this edge
            float edgeTravel = Vector2.Dot(dir, _contactPoint - p0);

            if (edgeTravel < 0.01f)
            {
                result.linearT = 0;
                result.isAngular = false;
                result.angularT = 0;
            }
            else if (edgeTravel > length - 0.01f)
            {
                result.linearT = 1f;

                if (next.isHill)
                {
                    result.isAngular = true;
                    // Subtracting π/2 puts the normal's angle on the same footing as the two edge
                    // direction angles it is interpolated between.
                    result.angularT = Angle.inverseLerp(angle, next.edgeAngle, _contactNormal.toAngleFast() - Angle.piBy2);
                }
                else
                {
                    result.isAngular = false;
                    result.angularT = 0;
                }
            }
            else
            {
                result.linearT = edgeTravel / length;
                result.isAngular = false;
                result.angularT = 0;
            }

            return result;
        }
        
        /// <summary>
        /// Finds the closest point on the segment. Beyond either end, the nearer endpoint is the
        /// contact and the normal points from it to the position; otherwise the contact is the foot
        /// of the perpendicular and the normal is this edge's normal. E.g. p0 (0,0), p1 (2,0), pos
        /// (3,1): travel 3 &gt; 2, so the contact is (2,0) and the normal is (1,1)/√2.
        /// </summary>
        public void computeContact(Vector2 _posAtTOI, out Vector2 _contactPoint, out Vector2 _contactNormal)
        {
            float edgeTravel = Vector2.Dot(dir, _posAtTOI - p0);
            
            if (edgeTravel < 0f || edgeTravel > length)
            {
                //project against the vertices
                _contactPoint = edgeTravel > 0f ? p1 : p0;
                _contactNormal = (_posAtTOI - _contactPoint).normalized;
            }
            else
            {
                //project against the edge
                _contactPoint = p0 + edgeTravel * dir;
                _contactNormal = normal;
            }
        }

        /// <summary>
        /// Same projection, but the segment comes from the cast result's fixture and child index,
        /// so no StickEdge is needed; the fixture must hold a ChainShape.
        /// </summary>
        public static void computeContact(ShapeCastResult _castResult, out Vector2 _contactPoint, out Vector2 _contactNormal)
        {
            ChainShape chainShape = (ChainShape) _castResult.fixture.Shape;
            Vector2 v1 = default(Vector2), v2 = default(Vector2);
            chainShape.getEdgeVertices(_castResult.index, out v1, out v2, _castResult.fixture.Body);

            float length;
            Vector2 dir = (v2 - v1).normalized(out length);
            float edgeTravel = Vector2.Dot(dir, _castResult.posAtTOI - v1);

            if (edgeTravel < 0f || edgeTravel > length)
            {
                //project against the vertices
                _contactPoint = edgeTravel > 0f ? v2 : v1;
                _contactNormal = (_castResult.posAtTOI - _contactPoint).normalized;
            }
            else
            {
                //project against the edge
                _contactPoint = v1 + edgeTravel * dir;
                _contactNormal = dir.perpendicular();
            }
        }
        
        /// <summary>
        /// E.g. contact (2,0), normal (0,1) and extrusion 0.5 give (2,0.5).
        /// </summary>
        public static void computePosAndNormal(ShapeCastResult _castResult, float _extrusion, out Vector2 _pos, out Vector2 _normal)
        {
            computeContact (_castResult, out _pos, out _normal);
            _pos += _normal * _extrusion;
        }

        /// <summary>
        /// The sign of _moveDistance picks the direction, and zero skips the loop. Each pass spends
        /// distance on the current edge or corner. When the whole piece is used up, this instance
        /// reinitialises on the neighbour and progress is placed at the matching end. Leftover
        /// distance is written back with the original sign. E.g. from linearT 0.5 on a 4-long edge
        /// with a colinear next, moving 5 uses 2, steps onto next at linearT 0, then continues with
        /// 3.
        /// </summary>
        public void moveAlong(ref EdgeProgress _progress, ref float _moveDistance, float _extrusion, [NotNull] EdgeTransitionCallback _callback)
        {
            DebugExt.AssertException(_callback != null, "_callback cannot be null");
            
            bool forward = _moveDistance > 0;
            
            //using the absolute move distance remaining is easier to compute
            float moveDistanceRemaining = Mathf.Abs(_moveDistance);
            
            //consume each edge until there is no distance left to move
            while (moveDistanceRemaining > 1e-6f)
            {
                //consume each type of movement
                bool consumed = _progress.isAngular ?
                    consumeAngular(ref _progress, ref moveDistanceRemaining, forward, _extrusion, _callback):  
                    consumeLinear(ref _progress, ref moveDistanceRemaining, forward, _extrusion, _callback);

                // A consume step returns false when the distance ran out mid-edge or a callback
                // stopped the walk.
                if (consumed == false)
                    break;
                
                //move to the next edge and transfer
                init(forward ? next.id : prev.id);
                _progress = transferToNextEdge(forward, _extrusion);
            }
            
            //return move distance remaining in same movement direction
            _moveDistance = forward ? moveDistanceRemaining : -moveDistanceRemaining;
        }

        /// <summary>
        /// Rounds the hill at next with radius _extrusion, and the arc still ahead scales with the
        /// unfinished fraction of the corner angle. If that arc covers the remainder, angularT
        /// advances and the walk stops. Otherwise the arc is spent and HillToLinear is reported.
        /// Going backward, the walk then returns to linear movement on this edge; going forward, it
        /// returns true so moveAlong steps onto next.
        /// </summary>
        private bool consumeAngular(ref EdgeProgress _progress, ref float _moveDistanceRemaining, bool _forward, float _extrusion, [NotNull] EdgeTransitionCallback _callback)
        {
            //only consume angular if there is a hill transition
            Angle cornerAngle = next.cornerAngle;
            
            //consume whatever remaining part of the angular distance is possible
            Angle diff = _forward ? cornerAngle * (1f - _progress.angularT) : cornerAngle * _progress.angularT;
            // E.g. at angularT 0.4, 60% of the corner angle remains moving forward and 40% moving
            // backward.
            float distance = diff.arcLength(_extrusion);

            if (distance >= _moveDistanceRemaining)
            {
                //all remaining distance has been utilized
                _progress.angularT += (_moveDistanceRemaining * (_forward ? 1 : -1)) / cornerAngle.arcLength (_extrusion);
                _moveDistanceRemaining = 0;
                return false;
            }
            
            //consume the entire angular movement
            _moveDistanceRemaining -= distance;

            //notify transition
            if (_callback(EdgeTransitionType.HillToLinear, _progress, _moveDistanceRemaining, _forward) == false)
                return false;
        
            //check if required to keep consuming linearly, only for backward transition
            if (_forward == false)
            {
                _progress.isAngular = false;
                _progress.angularT = 0;
                return consumeLinear(ref _progress, ref _moveDistanceRemaining, _forward, _extrusion, _callback);
            }

            return true;
        }

        /// <summary>
        /// Intersects the line through the corner along the sum of the two normals with this edge
        /// shifted by the extrusion along its normal. That point is brought back onto the edge, and
        /// its distance from the corner is the stretch linear movement skips inside the bowl. E.g.
        /// a 90° bowl with extrusion 0.5 gives 0.5.
        /// </summary>
        public float getBowlLength(ref Corner _corner, float _extrusion)
        {
            Vector2 tangentUp, tangentUpNew, point;

            Vector2 lineUp = _corner.normal + normal;
            tangentUp = lineUp.normalized;
            tangentUpNew = normal * _extrusion;
            point = Math2d.lineLineIntersection (p0 + tangentUpNew, p1 + tangentUpNew, _corner.point, _corner.point + tangentUp);
            point -= tangentUpNew;

            return (_corner.point - point).magnitude;
        }
        
        /// <summary>
        /// The distance available is the rest of the edge in the move direction, minus the bowl
        /// stretch when that corner is a bowl. If it covers the remainder, linearT moves and the
        /// walk stops. Otherwise the edge is spent and the corner type decides what happens.
        /// EndOfChain reports and stops. Bowl and Hill report, may be vetoed, then fall into
        /// Colinear.
        /// </summary>
        private bool consumeLinear(ref EdgeProgress _progress, ref float _moveDistanceRemaining, bool _forward, float _extrusion, [NotNull] EdgeTransitionCallback _callback)
        {
            //test if edge length is big enough to continue consuming edges
            float distance;
            
            if (_forward)
            {
                // E.g. length 4 at linearT 0.25 moving forward leaves 3, or 2.5 when next is a
                // bowl of length 0.5.
                distance = length * (1f - _progress.linearT);
                if (next.isBowl)
                    distance -= getBowlLength(ref next, _extrusion);
            }
            else
            {
                distance = length * _progress.linearT;
                if (prev.isBowl)
                    distance -= getBowlLength(ref prev, _extrusion);
            }

            if (distance >= _moveDistanceRemaining)
            {
                //all remaining has been utilized
                _progress.linearT += _moveDistanceRemaining*(_forward ? 1 : -1) / length;
                _moveDistanceRemaining = 0;
                return false;
            }

            //consume the entire edge
            _moveDistanceRemaining -= distance;

            //get the appropriate corner and type
            EdgeCornerType cornerType = _forward ? next.cornerType : prev.cornerType;

            switch (cornerType)
            {
                //notify transition event
                case EdgeCornerType.EndOfChain:
                    _callback(EdgeTransitionType.EndOfChain, _progress, _moveDistanceRemaining, _forward);
                    return false;
                case EdgeCornerType.Bowl:
                    if (_callback(EdgeTransitionType.Bowl, _progress, _moveDistanceRemaining, _forward) == false)
                        return false;
                    goto case EdgeCornerType.Colinear;
                case EdgeCornerType.Hill:
                    if (_callback(EdgeTransitionType.LinearToHill, _progress, _moveDistanceRemaining, _forward) == false)
                        return false;
                    goto case EdgeCornerType.Colinear;

                //re-transfer back if hill transition goes to an edge of greater angle
                case EdgeCornerType.Colinear:
                    // A forward hill is rounded at p1 before leaving this edge. A backward hill
                    // arc belongs to the previous edge's next corner and is walked there, since
                    // transferToNextEdge enters that edge at angularT 1.
                    if (_forward && next.isHill)
                    {
                        _progress.isAngular = true;
                        _progress.angularT = 0f;
                        return consumeAngular(ref _progress, ref _moveDistanceRemaining, _forward, _extrusion, _callback);
                    }
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs after init on the new edge, so prev and next here are the new edge's corners. A
        /// forward entry starts at p0, or just past the bowl stretch. A backward entry starts at
        /// p1, or before the bowl stretch, or fully around the hill so the arc is walked back
        /// first. E.g. a bowl length of 0.5 on a 4-long edge gives 0.125 forward and 0.875
        /// backward.
        /// </summary>
        private EdgeProgress transferToNextEdge(bool _forward, float _extrusion)
        {
            EdgeProgress result;
            result.isAngular = false;
            result.angularT = 0;
            
            if (_forward)
            {
                if (prev.isBowl)
                {
                    float bowlLen = getBowlLength(ref prev, _extrusion);
                    result.linearT = bowlLen / length;
                }
                else
                {
                    result.linearT = 0;
                }
            }
            else
            {
                if (next.isBowl)
                {
                    float bowlLen = getBowlLength(ref next, _extrusion);
                    result.linearT = 1f - bowlLen / length;
                }
                else if (next.isHill)
                {
                    result.linearT = 1f;
                    result.isAngular = true;
                    result.angularT = 1f;
                }
                else
                {
                    result.linearT = 1f;
                }
            }

            return result;
        }

        /// <summary>
        /// Per-edge material read from the owning ICollider; the owner must be of that type.
        /// </summary>
        public GameMaterial gameMaterial
        {
            get
            {
                ICollider c = (ICollider) fixture.owner;
                return c.getGameMaterial(index);
            }
        }
        
        /// <summary>
        /// True when the fixture marks this edge open; GrabEdgeUtility skips such edges.
        /// </summary>
        public bool open
        {
            get { return fixture.isEdgeOpen(index); }
        }
    }
}
