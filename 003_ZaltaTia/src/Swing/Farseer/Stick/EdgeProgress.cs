namespace Swing.Farseer.Stick
{
    /// <summary>
    /// A position on a stick edge: linearT along p0..p1, or angularT around the hill at p1 when
    /// isAngular.
    /// </summary>
    public struct EdgeProgress
    {
        public float linearT;
        public bool isAngular;
        public float angularT;
    }
}
