/*
 * Produces a 2D noise offset for a given time: one simplex noise sample per axis, each with its
 * own speed, offset and amplitude, scaled by a power.
 */
using UnityEngine;

namespace Swing
{
    public static class PerlinUtility
    {

        [System.Serializable]
        public struct Param
        {
            public Vector2 amplitude;
            public Vector2 speed;
            public Vector2 offset;
        }

        public static Vector3 generate2d(Param _param, float _time, float _power)
        {
            // Each axis subtracts 0.5 from its sample and doubles it before scaling; z stays zero.
            return new Vector3(
                    (Perlin.SimplexNoise.Generate(_time * _param.speed.x + _param.offset.x) - 0.5f) * 2.0f * _param.amplitude.x * _power,
                    (Perlin.SimplexNoise.Generate(_time * _param.speed.y + _param.offset.y) - 0.5f) * 2.0f * _param.amplitude.y * _power,
                    0.0f
                        );
        }
    }
}
