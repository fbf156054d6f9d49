using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Position, rotation and scale of a transform, held apart from any transform.
    /// </summary>
    public class TransformCoordinates
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 scale = Vector3.one;

        /// <summary>
        /// Converts coordinates given in _space's local space to world space.
        /// </summary>
        public void transform(Transform _space)
        {
            position = _space.TransformPoint(position);
            rotation = _space.rotation * rotation;
            scale = Vector3.Scale(_space.lossyScale, scale);
        }
    }
}
