using UnityEngine;

namespace FarseerPhysics.Dynamics
{
    public static class BodyExtensions
    {
        extension(Body _this)
        {
            /// <summary>
            /// The body's rotation in radians, as last set; it is not wrapped.
            /// </summary>
            public float angle => _this._sweep.A;

            /// <summary>
            /// The body's world matrix, without scale, placed at depth _z.
            /// </summary>
            public Matrix4x4 getMatrix(float _z)
            {
                var pos = _this._xf.p;
                return Matrix4x4.TRS(new Vector3(pos.X, pos.Y, _z), Quaternion.Euler(0f, 0f, _this._sweep.A * Mathf.Rad2Deg), Vector3.one);
            }
        }
    }
}
