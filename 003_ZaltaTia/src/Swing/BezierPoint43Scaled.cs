/*
 * Holds a location on a scaled Bezier spline, given as an edge, its index and a parameter t within
 * the edge. Position, tangent, direction, normal, distances and scale are recomputed from the edge
 * on every access rather than cached.
 */
using UnityEngine;

namespace Swing {
	//-- wraper avec toutes les infos intéressantes sur un point de la spline

	public struct BezierPoint43Scaled {
		public BezierEdge43Scaled	edge;
		public int					edgeIndex;
		public float				edgeT;


		public Vector3	pos {get{ return edge.bezier.getPos( edgeT ); }}
		public Vector3	tan {get{ return edge.bezier.getTan( edgeT ); }}
		public Vector3	dir {get{ return edge.bezier.getDir( edgeT ); }}
		public Vector3	normal {get{ return edge.bezier.getNormal( edgeT ); }}
		/// <summary>
		/// Distance along the whole curve is the edge's start distance plus the distance inside the
		/// edge. For example, a start of 10 and 2.5 at edgeT gives 12.5.
		/// </summary>
		public float	curveDist { get { return edge.startDist + edge.getDistanceAtT(edgeT); } }
		public float	edgeDist { get { return edge.getDistanceAtT(edgeT); } }

		public float	scaledCurveDist { get { return edge.scaledStartDist + edge.getScaledDistanceAtT(edgeT); } }
		public float	scaledEdgeDist { get { return edge.getScaledDistanceAtT(edgeT); } }

		/// <summary>
		/// Scale is read from a separate scale curve, evaluated at the same edgeT as the position.
		/// </summary>
		public float	scale { get { return edge.scaleBezier.getPos(edgeT); } }
	}
}
