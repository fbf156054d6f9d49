using UnityEngine;

namespace ZaltaTia.Seasons
{
    public static class TransformCoordinatesExtensions
    {
        /// <summary>
        /// Places the transform at world coordinates: the scale is divided by the parent's, so the
        /// resulting lossy scale is _coordinates.scale.
        /// </summary>
        public static void coordinates(this Transform _this, TransformCoordinates _coordinates)
        {
            _this.position = _coordinates.position;
            _this.rotation = _coordinates.rotation;
            Vector3 scale = _coordinates.scale;
            Transform parent = _this.parent;
            if (parent)
            {
                Vector3 parentScale = parent.lossyScale;
                scale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
            _this.localScale = scale;
        }
    }
}
