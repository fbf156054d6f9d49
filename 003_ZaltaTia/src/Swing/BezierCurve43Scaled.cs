/*
 * Chains edges end to end and maps between a distance along the whole chain and an edge index plus
 * parameter, in two measures: plain arc length and a scaled length in which each stretch is
 * divided by the local scale. sample must run before any query, or computeLength once every edge
 * has been sampled. It stores each edge's start offsets and the running totals that the lookups
 * compare against. Lookups scan the edges in order and pass the remainder to that edge's own
 * sample table.
 */
namespace Swing
{
	public class BezierCurve43Scaled
	{
		public BezierEdge43Scaled[] edges;
		
		
		
		
		
		/// <summary>
		/// Splits each edge into _sampleCount equal parameter steps, e.g. 4 gives a step of 0.25,
		/// so the last sample lands at t = 1.
		/// </summary>
		public void sample(int _sampleCount)
		{
			sample(_sampleCount, 1.0f/_sampleCount);
		}
		
		// metrics {
		
		public float length { get; private set; }
		
		/// <summary>
		/// Returns the first edge whose end lies past _distance, so a distance exactly on a joint
		/// goes to the later edge; a distance at or beyond the total length yields the last edge at
		/// t = 1.
		/// </summary>
		public BezierEdge43Scaled getEdgeTAtDistance(float _distance, out int _edgeIndex, out float _edgeT)
		{
			int numEdges = edges.Length;
			for(int i=0; i<numEdges; ++i)
			{
				BezierEdge43Scaled edge = edges[i];
				if(edge.endDist > _distance)
				{
					_edgeIndex = i;
					_edgeT = edge.getTAtDistance(_distance-edge.startDist);
					return edge;
				}
			}
			
			_edgeIndex = numEdges-1;
			_edgeT = 1.0f;
			return edges[_edgeIndex];
		}
		
		public float getDistanceAtEdgeT(int _edgeIndex, float _edgeT)
		{
			// An index past the last edge stands for the end of the curve.
			if(_edgeIndex > edges.Length-1)
				return length;
			
			BezierEdge43Scaled edge = edges[_edgeIndex];
			return edge.startDist + edge.getDistanceAtT(_edgeT);
		}
		
		public BezierPoint43Scaled atEdgeT(int _edgeIndex, float _edgeT)
		{
			BezierPoint43Scaled result;
			result.edge = edges[_edgeIndex];
			result.edgeIndex = _edgeIndex;
			result.edgeT = _edgeT;
			
			return result;
		}
		
		public BezierPoint43Scaled atDistance(float _distance)
		{
			BezierPoint43Scaled result;
			result.edge = getEdgeTAtDistance(_distance, out result.edgeIndex, out result.edgeT);
			
			return result;
		}
		
		// } metrics
		
		
		public void sample(int _sampleCount=8, float _sampleStep=0.125f)
		{
			// Offsets are rebuilt from zero, so each edge starts at the sum of the lengths before
			// it, e.g. edges of 3 and 5 start at 0 and 3 and the total is 8.
			length = 0.0f;
			scaledLength = 0.0f;
			for(int i=0, num=edges.Length; i<num; ++i)
			{
				BezierEdge43Scaled edge = edges[i];
				edge.sample(_sampleCount, _sampleStep);
				edge.startDist = length;

				length += edge.length;
				
				edge.scaledStartDist = scaledLength;
				scaledLength += edge.scaledLength;
			}
		}
		
		/// <summary>
		/// Recomputes offsets and totals from the lengths the edges already hold, without
		/// resampling them.
		/// </summary>
		public void computeLength()
		{
			length = 0.0f;
			scaledLength = 0.0f;
			for(int i=0, num=edges.Length; i<num; ++i)
			{
				BezierEdge43Scaled edge = edges[i];
				edge.startDist = length;
				
				length += edge.length;
				
				edge.scaledStartDist = scaledLength;
				scaledLength += edge.scaledLength;
			}
		}
		
		
		
		
		// scaled... {
		public float scaledLength { get; private set; }
		
		public BezierEdge43Scaled getEdgeTAtScaledDistance(float _distance, out int _edgeIndex, out float _edgeT)
		{
			int numEdges = edges.Length;
			for(int i=0; i<numEdges; ++i)
			{
				BezierEdge43Scaled edge = edges[i];
				if(edge.scaledEndDist > _distance)
				{
					_edgeIndex = i;
					_edgeT = edge.getTAtScaledDistance(_distance-edge.scaledStartDist);
					return edge;
				}
			}
			
			_edgeIndex = numEdges-1;
			_edgeT = 1.0f;
			return edges[_edgeIndex];
		}
		
		public float getScaledDistanceAtEdgeT(int _edgeIndex, float _edgeT)
		{
			if(_edgeIndex > edges.Length-1)
				return scaledLength;
			
			BezierEdge43Scaled edge = edges[_edgeIndex];
			return edge.scaledStartDist + edge.getScaledDistanceAtT(_edgeT);
		}
		
		public BezierPoint43Scaled atScaledDistance(float _distance)
		{
			BezierPoint43Scaled result;
			result.edge = getEdgeTAtScaledDistance(_distance, out result.edgeIndex, out result.edgeT);
			
			return result;
		}
		
		/// <summary>
		/// Converts through the shared edge parameter: the scaled distance becomes an edge and t,
		/// then t is measured on that edge's unscaled table.
		/// </summary>
		public float scaledDistToUnscaled(float _scaledDist)
		{
			int edgeIndex;
			float edgeT;
			BezierEdge43Scaled edge = getEdgeTAtScaledDistance(_scaledDist, out edgeIndex, out edgeT);
			return edge.startDist + edge.getDistanceAtT(edgeT);
		}
		
		public float unscaledDistToScaled(float _unscaledDist)
		{
			int edgeIndex;
			float edgeT;
			BezierEdge43Scaled edge = getEdgeTAtDistance(_unscaledDist, out edgeIndex, out edgeT);
			return edge.scaledStartDist + edge.getScaledDistanceAtT(edgeT);
		}
		// } scaled...
	}
}
