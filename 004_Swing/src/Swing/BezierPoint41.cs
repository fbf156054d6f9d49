namespace Swing {
	/// <summary>
	/// An edge of a 1D Bezier curve and a t on it.
	/// </summary>
	public struct BezierPoint41 {
		public BezierEdge41 edge;
		public int edgeIndex;
		public float edgeT;
	}
}
