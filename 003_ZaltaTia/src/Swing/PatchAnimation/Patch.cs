namespace Swing.PatchAnimation
{
    /// <summary>
    /// Sizes of a grid patch of _xCount by _yCount quads.
    /// </summary>
    public static class Patch
    {
        public static int getVertexCount(int _xCount, int _yCount)
        {
            return (_xCount + 1) * (_yCount + 1);
        }

        /// <summary>
        /// Triangle indices, three per triangle and two triangles per quad.
        /// </summary>
        public static int getTriangleCount(int _xCount, int _yCount)
        {
            return _xCount * _yCount * 6;
        }
    }
}
