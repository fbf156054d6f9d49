namespace Swing.PatchAnimation
{
    public static class BezierPatch43
    {
        /// <summary>
        /// Fills the triangles of a grid patch whose vertices are stored column by column,
        /// _yCount + 1 per column from _vertexOffset, writing from _triangleOffset. Quads are
        /// wound clockwise with x to the right and y up.
        /// </summary>
        public static void computeTriangles(int _xCount, int _yCount, int[] _triangles, int _vertexOffset, int _triangleOffset)
        {
            int it = _triangleOffset;
            for (int x = 0; x < _xCount; x++)
            {
                int column = _vertexOffset + x * (_yCount + 1);
                int nextColumn = column + _yCount + 1;
                for (int y = 0; y < _yCount; y++)
                {
                    int a = column + y, b = a + 1, c = nextColumn + y, d = c + 1;
                    _triangles[it++] = a;
                    _triangles[it++] = b;
                    _triangles[it++] = c;
                    _triangles[it++] = b;
                    _triangles[it++] = d;
                    _triangles[it++] = c;
                }
            }
        }
    }
}
