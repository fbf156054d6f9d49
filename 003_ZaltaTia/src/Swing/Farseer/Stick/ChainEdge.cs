/*
 * Names one edge of a chain fixture by fixture and edge index and reads its world-space vertices,
 * direction, normal, angle, material and type through the `ChainShape` extension methods and the
 * fixture's body. Static overloads give the same queries without building the struct. The
 * fixture's shape is always cast to `ChainShape`, so each call expects a chain fixture.
 * Classification maps the edge angle onto Floor, Wall or Ceiling bands using a floor and a wall
 * angle threshold in radians.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using JetBrains.Annotations;
using ZaltaTia.Seasons;
using UnityEngine;

namespace Swing.Farseer.Stick
{
    using GameMaterial = ZaltaTia.Seasons.GameMaterial;

    public struct ChainEdge
    {
        public readonly Fixture fixture;
        public readonly int index;

        /// <summary>
        /// Thresholds in radians for the stick classification: floor within π/6 of horizontal,
        /// ceiling within π/3 of the reverse direction.
        /// </summary>
        public const float stickFloorAngle = Mathf.PI / 6f;
        public const float stickWallAngle = Mathf.PI / 3f;

        public const float cameraConstraintFloorAngle = 1.2217305f;
        public const float cameraConstraintWallAngle = 1.3962634f;

        public ChainEdge(Fixture _fixture, int _index)
        {
            fixture = _fixture;
            index = _index;
        }

        public ChainShape chain { get { return (ChainShape)fixture.Shape; } }
        public bool open { get { return fixture.isEdgeOpen(index); } }
        /// <summary>
        /// The property reads the material from the fixture's `UserData`, while the static
        /// `getGameMaterial` reads it from `owner`.
        /// </summary>
        public GameMaterial gameMaterial { get { return ((ICollider)fixture.UserData).getGameMaterial(index); } }

        // Vertex

        public Vector2 getP0()
        {
            return chain.getEdgeVertex(index, false, fixture.Body);
        }

        public Vector2 getP1()
        {
            return chain.getEdgeVertex(index, true, fixture.Body);
        }

        /// <summary>
        /// False selects the start vertex, as `getP0` does; true selects the end vertex, as `getP1`
        /// does.
        /// </summary>
        public Vector2 getVertex(bool _end)
        {
            return chain.getEdgeVertex(index, _end, fixture.Body);
        }

        public void getVertices(out Vector2 _v1, out Vector2 _v2)
        {
            chain.getEdgeVertices(index, out _v1, out _v2, fixture.Body);
        }

        // Property

        public Vector2 getDir()
        {
            return chain.getEdgeDir(index, fixture.Body);
        }

        public Vector2 getNormal()
        {
            return chain.getEdgeNormal(index, fixture.Body);
        }

        public Angle getAngle()
        {
            return chain.getEdgeAngle(index, fixture.Body);
        }

        public EdgeType getType(float _floorAngleRad, float _wallAngleRad)
        {
            var angle = chain.getEdgeAngle(index, fixture.Body);
            return getType(angle, _floorAngleRad, _wallAngleRad);
        }

        /// <summary>
        /// The thresholds here are chosen by `StickEdge.getEdgeType`, not passed in.
        /// </summary>
        public EdgeType getTypeForStick()
        {
            return StickEdge.getEdgeType(fixture, index);
        }

        // -------------------------------------------------------------------------
        // Static
        // -------------------------------------------------------------------------

        public static void getVertices(Fixture _fixture, int _iEdge, out Vector2 _v1, out Vector2 _v2)
        {
            var chain = (ChainShape) _fixture.Shape;
            chain.getEdgeVertices(_iEdge, out _v1, out _v2, _fixture.Body);
        }

        public static Vector2 getDir(Fixture _fixture, int _iEdge)
        {
            var chain = (ChainShape) _fixture.Shape;
            return chain.getEdgeDir(_iEdge, _fixture.Body);
        }

        public static Angle getAngle(Fixture _fixture, int _iEdge)
        {
            var chain = (ChainShape)_fixture.Shape;
            return chain.getEdgeAngle(_iEdge, _fixture.Body);
        }

        /// <param name="_fixture">Fixture</param>
        /// <param name="_iEdge">Index of the edge in the shape</param>
        /// <param name="_floorAngleRad">Floor angle in radian</param>
        /// <param name="_wallAngleRad">Wall angle in radian</param>
        /// <returns>Type of the edge in the shape</returns>
        public static EdgeType getType(Fixture _fixture, int _iEdge, float _floorAngleRad,
            float _wallAngleRad)
        {
            var chain = (ChainShape)_fixture.Shape;
            var angle = chain.getEdgeAngle(_iEdge, _fixture.Body);
            return getType(angle, _floorAngleRad, _wallAngleRad);
        }

        [PublicAPI]
        public static GameMaterial getGameMaterial(Fixture _fixture, int _iEdge)
        {
            var collider = (ICollider)_fixture.owner;
            return collider.getGameMaterial(_iEdge);
        }

        /// <summary>
        /// Example with the stick angles: 0.3 rad gives Floor (below π/6 ≈ 0.52), 1.0 gives Wall
        /// (below 2π/3 ≈ 2.09), 3.0 gives Ceiling (below 4π/3 ≈ 4.19), 5.0 gives Wall (below 11π/6
        /// ≈ 5.76), and 6.0 gives Floor again.
        /// </summary>
        public static EdgeType getType(Angle _angle, float _floorAngleRad,
            float _wallAngleRad)
        {
            // The angle is wrapped into one turn first, so the band comparisons below cover every
            // edge direction.
            var angleRad = _angle.wrapped2Pi.rad;

            if (angleRad < _floorAngleRad)
                return EdgeType.Floor;

            if (angleRad < Mathf.PI - _wallAngleRad)
                return EdgeType.Wall;

            if (angleRad < Mathf.PI + _wallAngleRad)
                return EdgeType.Ceiling;

            if (angleRad < Mathf.PI * 2 - _floorAngleRad)
                return EdgeType.Wall;

            return EdgeType.Floor;
        }
    }
}
