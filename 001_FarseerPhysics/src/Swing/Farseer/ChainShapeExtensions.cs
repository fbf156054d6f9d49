/*
 * Extension methods that set up a Farseer ChainShape from a vertex list and read its edges back by
 * index. Edge i always runs from Vertices[i] to Vertices[i + 1], so every edge query takes an
 * index from 0 to getEdgeCount() - 1. Each query comes in a local-space form and a form taking a
 * Body, which maps the result through that body into world space. Calling init first, or otherwise
 * filling Vertices, is required before any query.
 */
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.Farseer {
//*************************************************************************************
// NAMESPACE
//*************************************************************************************

//*************************************************************************************
// CLASS
//*************************************************************************************
public static class ChainShapeExtensions {
//*************************************************************************************
// FUNCTIONS
//*************************************************************************************
	public static void init(this ChainShape _this, IList<Microsoft.Xna.Framework.Vector2> vertices, bool createLoop = false) {
		// The radius is a fixed 0.01 skin, not taken from the input.
		_this.ShapeType = ShapeType.Chain;
		_this._radius = 0.01f;
		_this.Vertices = new FarseerPhysics.Common.Vertices(vertices);
		// Closing the loop appends a copy of the first vertex, so A,B,C becomes A,B,C,A with three
		// edges. PrevVertex becomes C, the vertex before the closing copy, and NextVertex becomes
		// B. Together these give the first and last edges neighbours across the seam. An empty
		// list throws on vertices[0].
		if (createLoop) {
			_this.Vertices.Add(vertices[0]);
			_this.PrevVertex = _this.Vertices[_this.Vertices.Count - 2];
			_this.NextVertex = _this.Vertices[1];
		}
	}
    //********************************************************************
    public static bool isLooping(this ChainShape _this) {
		// Two or fewer vertices never count as a loop, even if they coincide. Otherwise the chain
		// loops when the first and last vertices lie within a tiny squared distance of each other,
		// which matches the copy that init appends.
		if (_this.Vertices.Count > 2) {
			var vFirst = _this.Vertices[0];
			var vLast = _this.Vertices[_this.Vertices.Count - 1];
			return Microsoft.Xna.Framework.Vector2.DistanceSquared(vFirst, vLast) < 1.4210855e-14f;
		}
		return false;
	}
    //********************************************************************
	public static int getEdgeCount(this ChainShape _this) {
		// N vertices give N - 1 edges, and a looped chain's closing copy counts as a vertex. An
		// empty Vertices list yields -1.
		return _this.Vertices.Count - 1;
	}
    //********************************************************************
	// Get the vertices of an edge by index.
	public static void getEdgeVertices(this ChainShape _this, int _index, out Vector2 _v1, out Vector2 _v2) {
		// There is no bounds check, so the valid index range is 0 to getEdgeCount() - 1.
		_v1 = _this.Vertices[_index];
		_v2 = _this.Vertices[_index + 1];
	}
    //********************************************************************
	// Get the vertices of an edge by index.
	public static void getEdgeVertices(this ChainShape _this, int _index, out Vector2 _v1, out Vector2 _v2, Body _bodyWorldTranform) {
		_v1 = _this.Vertices[_index];
		_v2 = _this.Vertices[_index + 1];
		// Points use TransformPoint so that the body's position applies as well as its rotation.
		_v1 = _bodyWorldTranform.TransformPoint(_v1);
		_v2 = _bodyWorldTranform.TransformPoint(_v2);
	}
    //********************************************************************
	// Get a vertex by index.
	public static Vector2 getEdgeVertex(this ChainShape _this, int _edgeIndex, bool _end) {
		// The vertex index is the edge index plus _end.toInt(), so _end picks which end of the
		// edge is returned.
		return _this.Vertices[_edgeIndex + _end.toInt()];
	}
    //********************************************************************
	// Get a vertex by index.
	public static Vector2 getEdgeVertex(this ChainShape _this, int _edgeIndex, bool _end, Body _bodyWorldTranform) {
		var v = _this.Vertices[_edgeIndex + _end.toInt()];
		return _bodyWorldTranform.TransformPoint(v);
	}
    //********************************************************************
	// Get a normalized vector of the edge from v1 to v2.
	public static Vector2 getEdgeDir(this ChainShape _this, int _index) {
		var v1 = _this.Vertices[_index];
		var v2 = _this.Vertices[_index + 1];
		return (v2 - v1).normalized;
	}
    //********************************************************************
	// Get a normalized vector of the edge from v1 to v2.
	public static Vector2 getEdgeDir(this ChainShape _this, int _index, Body _bodyWorldTranform) {
		var v1 = _this.Vertices[_index];
		var v2 = _this.Vertices[_index + 1];
		var d = (v2 - v1).normalized;
		// This is a direction, so TransformDirection is used and no translation is added.
		return _bodyWorldTranform.TransformDirection(d);
	}
    //********************************************************************
	// Get a normalized vector of the edge from v1 to v2.
	public static Vector2 getEdgeDir(this ChainShape _this, int _index, out float _length) {
		var v1 = _this.Vertices[_index];
		var v2 = _this.Vertices[_index + 1];
		// Normalizing and reporting the length in one call avoids a separate getEdgeLength call on
		// the same edge.
		return Microsoft.Xna.Framework.Vector2Extensions.normalized(v2 - v1, out _length);
	}
    //********************************************************************
	// Get a normalized vector of the edge from v1 to v2.
	public static Vector2 getEdgeDir(this ChainShape _this, int _index, Body _bodyWorldTranform, out float _length) {
		var v1 = _this.Vertices[_index];
		var v2 = _this.Vertices[_index + 1];
		var d = Microsoft.Xna.Framework.Vector2Extensions.normalized(v2 - v1, out _length);
		return _bodyWorldTranform.TransformDirection(d);
	}
    //********************************************************************
	// Get the normal of the edge from v1 to v2.
	public static Vector2 getEdgeNormal(this ChainShape _this, int _index) {
		var dir = _this.getEdgeDir(_index);
		// This is the unit edge direction turned by perpendicular(), so which side the normal
		// faces depends on the vertex order.
		return dir.perpendicular();
	}
    //********************************************************************
	// Get the normal of the edge from v1 to v2.
	public static Vector2 getEdgeNormal(this ChainShape _this, int _index, Body _bodyWorldTranform) {
		// The direction is transformed to world space before it is turned, so the normal is in
		// world space too.
		var dir = _this.getEdgeDir(_index, _bodyWorldTranform);
		return dir.perpendicular();
	}
    //********************************************************************
    public static float getEdgeLength(this ChainShape _this, int _index)	{
		var v1 = _this.Vertices[_index];
		var v2 = _this.Vertices[_index + 1];
		var d = (v2 - v1);
		return d.magnitude;
	}
    //********************************************************************
    public static Angle getEdgeAngle(this ChainShape _this, int _index)	{
		var v1 = _this.Vertices[_index];
		var v2 = _this.Vertices[_index + 1];
		var d = (v2 - v1);
		// The raw, non-normalized edge vector is passed, and only its direction affects the angle.
		return Angle.fromVector(d);
	}
    //********************************************************************
    public static Angle getEdgeAngle(this ChainShape _this, int _index, Body _bodyWorldTranform) {
		var v1 = _this.Vertices[_index];
		var v2 = _this.Vertices[_index + 1];
		var d = (v2 - v1);
		// The unnormalized edge vector is rotated into world space before the angle is taken.
		return Angle.fromVector(_bodyWorldTranform.TransformDirection(d));
	}
//*************************************************************************************
};
}
//*************************************************************************************
// EOF
//*************************************************************************************
