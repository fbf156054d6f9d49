/*
 * Texture transforms: none, quarter-turn clockwise or counterclockwise rotation, and horizontal or
 * vertical flip.
 */
namespace Swing
{
    public enum TextureOperation
    {
        None,
        RotateCw90,
        RotateCcw90,
        FlipHorizontal,
        FlipVertical
    }
}
