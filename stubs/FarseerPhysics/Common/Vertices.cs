// Stand-in for the Farseer physics library's Vertices: a plain list of points; there is no dynamics solver.
using System.Collections.Generic;
using FarseerPhysics.Common.Transforms;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(int capacity) : base(capacity)
        {
        }

        public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
        {
        }

        /// <summary>Twice the signed area: positive for counter-clockwise order.</summary>
        internal float signedArea2()
        {
            float area = 0f;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                area += MathUtils.Cross(a, b);
            }
            return area;
        }
    }
}
