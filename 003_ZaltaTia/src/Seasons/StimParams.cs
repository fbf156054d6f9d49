/*
 * Describes a shape sweep for StimUtility.emitStim: a start position, an end position, a depth and
 * a Farseer shape.
 */
using FarseerPhysics.Collision.Shapes;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public struct StimParams
    {
        public Vector2 startPos;
        public Vector2 endPos;
        public float depth;
        public Shape shape;

        public StimParams(Vector2 _startPos, Vector2 _endPos, float _depth, Shape _shape)
        {
            this.startPos = _startPos;
            this.endPos = _endPos;
            this.depth = _depth;
            this.shape = _shape;
        }

        public StimParams(Vector2 _pos, float _depth, Shape _shape)
            : this(_pos, _pos, _depth, _shape)
        {
        }

        /// <summary>
        /// Takes depth from the vector's z. Passing the Vector3 to the Vector2 parameters drops z,
        /// so (1, 2, 5) gives positions (1, 2) and depth 5.
        /// </summary>
        public StimParams(Vector3 _pos, Shape _shape)
            : this(_pos, _pos, _pos.z, _shape)
        {
        }
    }
}
