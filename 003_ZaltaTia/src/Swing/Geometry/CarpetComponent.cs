/*
 * Base for spline components that hold a Carpet reference.
 */
namespace Swing.Geometry
{
    public abstract class CarpetComponent : SplineComponent
    {
        public Carpet carpet;
    }
}
