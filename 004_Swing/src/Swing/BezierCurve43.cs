namespace Swing {
	/// <summary>
	/// A chain of 3D Bezier edges measured by distance along the whole chain.
	/// </summary>
	public class BezierCurve43 {
		public BezierEdge43[] edges;

		public float length { get; private set; }

		/// <summary>
		/// Samples each edge, then chains their start distances.
		/// </summary>
		public void sample(int _sampleCount) {
			length = 0;
			for(int i=0; i<edges.Length; i++) {
				BezierEdge43 edge = edges[i];
				edge.sample(_sampleCount);
				edge.startDist = length;
				length += edge.length;
			}
		}

		public BezierEdge43 getEdgeTAtDistance(float _distance, out int _edgeIndex, out float _edgeT) {
			int edgeCount = edges.Length;
			for(int edgeIndex=0; edgeIndex<edgeCount; edgeIndex++) {
				BezierEdge43 edge = edges[edgeIndex];
				if(edge.endDist > _distance) {
					_edgeIndex = edgeIndex;
					_edgeT = edge.getTAtDistance(_distance - edge.startDist);
					return edge;
				}
			}

			_edgeIndex = edgeCount-1;
			_edgeT = 1;
			return edges[_edgeIndex];
		}

		public BezierPoint43 atDistance(float _distance) {
			BezierPoint43 point = default(BezierPoint43);
			point.edge = getEdgeTAtDistance(_distance, out point.edgeIndex, out point.edgeT);
			return point;
		}
	}
}
