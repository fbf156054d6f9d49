using Swing.Farseer;
using UnityEngine;

namespace FarseerPhysics.Dynamics
{
    public static class FixtureExtensions
    {
        extension(Fixture _this)
        {
            /// <summary>
            /// The component that created the fixture and was given as its user data; null for any
            /// other user data.
            /// </summary>
            public Component owner => _this.UserData as Component;

            /// <summary>
            /// The body's matrix at the owner's depth, or at depth 0 without an owner.
            /// </summary>
            public Matrix4x4 matrix
            {
                get
                {
                    var o = _this.owner;
                    return _this.Body.getMatrix(o ? o.transform.position.z : 0f);
                }
            }

            public float angle => _this.Body.angle;

            /// <summary>
            /// An open edge lets casts through. Only an owner implementing IFixtureEdgeContainer
            /// opens edges.
            /// </summary>
            public bool isEdgeOpen(int _edgeIndex)
            {
                var container = _this.UserData as IFixtureEdgeContainer;
                return container != null && container.isOpen(_edgeIndex);
            }
        }
    }
}
