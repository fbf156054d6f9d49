/*
 * Marks a point on a 3D Bezier edge by its t parameter; each property re-evaluates the edge on
 * every read, so nothing is cached.
 */
using UnityEngine;

namespace Swing {
	public struct BezierPoint43 {
		public BezierEdge43 edge;
		public int edgeIndex;
		public float edgeT;

		public Vector3 pos { get {
			return edge.bezier.getPos(edgeT);
		}}
		
		public Vector3 tan { get {
			return edge.bezier.getTan(edgeT);
		}}

		public Vector3 dir { get {
			return edge.bezier.getDir(edgeT);
		}}

		public Vector3 normal { get {
			return edge.bezier.getNormal(edgeT);
		}}

		
		/// <summary>
		/// Distance along the whole curve, offset by where this edge starts on it.
		/// </summary>
		public float curveDist { get {
			return edge.startDist + edge.getDistanceAtT(edgeT);
		}}
		
		public float edgeDist { get {
			return edge.getDistanceAtT(edgeT);
		}}
	}
}
