using UnityEngine;

namespace ZaltaTia.Seasons
{
    public static class PhysicsUtility
    {
        public static readonly Vector2 worldGravity = new Vector2(0f, -10f);

        public static PhysicsPlayerParams playerParams { get; private set; }

        public static void setPlayerParams(PhysicsPlayerParams _params)
        {
            playerParams = _params;
        }

        /// <summary>
        /// Position at _time of a projectile thrown from _pos at _velocity under _gravity.
        /// </summary>
        public static Vector2 getProjectilePosition(Vector2 _pos, Vector2 _velocity, Vector2 _gravity, float _time)
        {
            return _pos + _velocity * _time + 0.5f * _time * _time * _gravity;
        }
    }
}
