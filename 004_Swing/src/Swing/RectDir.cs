/*
 * Eight rectangle directions: the four sides plus an Inv variant of each.
 */
namespace Swing
{
    public enum RectDir
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
        LeftInv = 4,
        RightInv = 5,
        TopInv = 6,
        BottomInv = 7
    }

}
