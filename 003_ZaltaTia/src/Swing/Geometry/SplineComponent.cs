using ZaltaTia;

namespace Swing.Geometry
{
    /// <summary>
    /// A component next to a spline, told by it whenever the spline changes.
    /// </summary>
    public abstract class SplineComponent : BaseMonoBehaviour
    {
        public virtual void onSplineUpdate(SplineUpdateType _updateType)
        {
        }
    }
}
