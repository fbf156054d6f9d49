namespace Swing {
	/// <summary>
	/// Represents a Bezier Spline Curve, i.e. a chain of Bezier Curve Edges.
	/// </summary>
	public class BezierCurve41 {
		/// <summary>
		/// The Edges making up the curve.
		/// </summary>
		public BezierEdge41[] edges;
		

		public void sample(int _sampleCount) {
			this.sample(_sampleCount, 1.0f/_sampleCount);
		}
		
		/// <summary>
		/// Each edge is sampled before its length is added, so startDist is the running total of
		/// earlier edges. Lengths 3 and 4 give edge 1 a start of 3 and a total of 7.
		/// </summary>
		public void sample(int _sampleCount=8, float _sampleStep=0.125f) {
			length = 0;
			
			int edgeCount = edges.Length;
			for(int i=0; i<edgeCount; i++) {
				BezierEdge41 edge = edges[i];
				edge.sample(_sampleCount, _sampleStep);
				
				edge.startDist = length;
				length += edge.length;
			}
		}

		/// <summary>
		/// Rebuilds startDist and length from the edges' current lengths without resampling them.
		/// </summary>
		public void computeLength() {
			length = 0;
			
			int edgeCount = edges.Length;
			for(int i=0; i<edgeCount; i++) {
				BezierEdge41 edge = edges[i];
				
				edge.startDist = length;
				length += edge.length;
			}
		}


		/// <summary>
		/// Gets the total length of the curve.
		/// </summary>
		/// <value>The total length.</value>
		public float length { get; private set; }


		/// <summary>
		/// Gets the edge for some given distance along the curve.
		/// </summary>
		/// <returns>The edge at distance.</returns>
		/// <param name="_distance">"_distance".</param>
		/// <param name="_edgeIndex">"_edgeIndex".</param>
		/// <param name="_edgeT">"_edgeT".</param>
		public BezierEdge41 getEdgeTAtDistance(float _distance, out int _edgeIndex, out float _edgeT) {
			int edgeCount = edges.Length;

			for(int edgeIndex=0; edgeIndex<edgeCount; edgeIndex++) {
				BezierEdge41 edge = edges[edgeIndex];
				// The strict comparison sends a distance on a boundary to the next edge. Beyond
				// length, the last edge at t 1 is returned. With no edges the index is -1 and the
				// lookup throws.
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


		public float getDistanceAtEdgeT(int _edgeIndex, float _edgeT) {
			// Indices past the last edge give the total length, while negative ones throw.
			if(_edgeIndex > edges.Length-1) {
				return length;
			}
			
			BezierEdge41 edge = edges[_edgeIndex];
			return edge.startDist + edge.getDistanceAtT(_edgeT);
		}


		public BezierPoint41 atEdgeT(int _edgeIndex, float _edgeT) {
			BezierPoint41 point;
			point.edge = edges[_edgeIndex];
			point.edgeIndex = _edgeIndex;
			point.edgeT = _edgeT;
			return point;
		}
		
		public BezierPoint41 atDistance(float _distance) {
			BezierPoint41 point = default(BezierPoint41);
			point.edge = getEdgeTAtDistance(_distance, out point.edgeIndex, out point.edgeT);
			return point;
		}

	}
}
