namespace Swing.Geometry
{
    /// <summary>
    /// A spline component working on the Ribbon of its GameObject.
    /// </summary>
    public abstract class RibbonComponent : SplineComponent
    {
        private Ribbon m_ribbon;

        public Ribbon ribbon
        {
            get
            {
                if (!m_ribbon)
                    m_ribbon = GetComponent<Ribbon>();
                return m_ribbon;
            }
            set { m_ribbon = value; }
        }
    }
}
