// Stand-in for the Farseer physics library's global Settings: values the game sets and reads; there is no dynamics solver, so none of them changes any motion.
using Microsoft.Xna.Framework;

namespace FarseerPhysics
{
    public static class Settings
    {
        public const float LinearSlop = 0.005f;
        public const int MaxPolygonVertices = 8;

        public static bool ContinuousPhysics = true;
        public static bool FixedUpdate;
        public static Vector2 Gravity = new Vector2(0f, -9.81f);
        public static float PolygonRadius = 2f * LinearSlop;
        public static bool setTransformByIgnoringContact;
    }
}
