/*
 * Marks a point on a 2D Bezier edge by its t parameter; each property re-evaluates the edge on
 * every read, so nothing is cached.
 */
using UnityEngine;

namespace Swing {
	public struct BezierPoint42 {
		public BezierEdge42 edge;
		public int edgeIndex;
		public float edgeT;

		public Vector2 pos { get {
			return edge.bezier.getPos(edgeT);
		}}
		
		public Vector2 tan { get {
			return edge.bezier.getTan(edgeT);
		}}

		public Vector2 dir { get {
			return edge.bezier.getDir(edgeT);
		}}

		public Vector2 normal { get {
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
