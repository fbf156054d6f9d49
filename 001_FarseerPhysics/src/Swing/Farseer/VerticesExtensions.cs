using FarseerPhysics.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.Farseer
{
	/// <summary>
	/// Extension functions for FarseerPhysics.Common.Vertices, including functions for enetering ccw, cw order, and functions for returning ccw ordered arrays of Vector2 and Vector3s.
	/// </summary>
	public static class VerticesExtensions
	{
		#region add points
		
		/// <summary>
		/// Adds an ordered array of points on a counter-clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector2 array of points ordered right to left to be added in counter-clockwise order.</param>
		public static void addPointsCcw(this Vertices _vertices, IList<Vector2> _points)
		{
			// Uses every element of the list.
			_vertices.addPointsCcw(_points, _points.Count);
		}
		
		/// <summary>
		/// Adds an array of points in a counter-clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector2 array of points ordered right to left to be added in counter-clockwise order.</param>
		/// <param name="_pointCount">The count of array elements, since an IList can not return a count of only the elements set.</param>
		public static void addPointsCcw(this Vertices _vertices, IList<Vector2> _points, int _pointCount)
		{
			// Walks from the last index down to zero, so points are added in the reverse of their
			// input order. A count of zero or less adds nothing. A count above the list's length
			// fails when indexing.
			for (int i = _pointCount - 1; i >= 0; i--)
			{
				_vertices.Add((Microsoft.Xna.Framework.Vector2)_points[i]);
			}
		}

		/// <summary>
		/// Adds an ordered array of points in a clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector2 array of points ordered right to left to be added in clockwise order.</param>
		public static void addPointsCw(this Vertices _vertices, IList<Vector2> _points)
		{
			_vertices.addPointsCw(_points, _points.Count);
		}
		
		/// <summary>
		/// Adds an array of points in a clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector2 array of points ordered right to left to be added in clockwise order.</param>
		/// <param name="_pointCount">The count of array elements, since an IList can not return a count of only the elements set.</param>
		public static void addPointsCw(this Vertices _vertices, IList<Vector2> _points, int _pointCount)
		{
			// Keeps the input order and copies only the first _pointCount elements. A count above
			// the list's length fails when indexing.
			for (int i = 0; i < _pointCount; i++)
			{
				_vertices.Add((Microsoft.Xna.Framework.Vector2)_points[i]);
			}
		}

		/// <summary>
		/// Adds an ordered array of points in a counter-clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector3 array of points ordered right to left to be added in counter-clockwise order.</param>
		public static void addPointsCcw(this Vertices _vertices, IList<Vector3> _points)
		{
			_vertices.addPointsCcw(_points, _points.Count);
		}

		/// <summary>
		/// Adds an array of points in a counter-clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector3 array of points ordered right to left to be added in counter-clockwise order.</param>
		/// <param name="_pointCount">The count of array elements, since an IList can not return a count of only the elements set.</param>
		public static void addPointsCcw(this Vertices _vertices, IList<Vector3> _points, int _pointCount)
		{
			// Reversed order, as in the Vector2 overload.
			for (int i = _pointCount - 1; i >= 0; i--)
			{
				_vertices.Add((Microsoft.Xna.Framework.Vector2)_points[i]);
			}
		}

		/// <summary>
		/// Adds an ordered array of points in a Clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector3 array of points ordered right to left to be added in Clockwise order.</param>
		public static void addPointsCw(this Vertices _vertices, IList<Vector3> _points)
		{
			_vertices.addPointsCw(_points, _points.Count);
		}

		/// <summary>
		/// Adds an array of points in a Clockwise coordinate space.
		/// </summary>
		/// <param name="_points">A Vector3 array of points ordered right to left to be added in Clockwise order.</param>
		/// <param name="_pointCount">The count of array elements, since an IList can not return a count of only the elements set.</param>
		public static void addPointsCw(this Vertices _vertices, IList<Vector3> _points, int _pointCount)
		{
			// Input order kept, as in the Vector2 overload.
			for (int i = 0; i < _pointCount; i++)
			{
				_vertices.Add((Microsoft.Xna.Framework.Vector2)_points[i]);
			}
		}

		#endregion

		#region to arrays

		/// <summary>
		/// Returns a Vector2 array of points ordered right to left in counter-clockwise order.
		/// </summary>
		/// <returns>A Vector2 array of points in counter-clockwise order.</returns>
		public static Vector2[] toVector2Ccw(this Vertices _vertices)
		{
			int count = _vertices.Count;
			// Stored order is kept as is, with no reversal, so this is the reverse of
			// addPointsCcw.
			Vector2[] points = new Vector2[count];
			for (int i = 0; i < count; i++)
			{
				points[i] = (Vector2)_vertices[i];
			}
			return points;
		}

		/// <summary>
		/// Returns a Vector3 array of points ordered right to left in counter-clockwise order.
		/// </summary>
		/// <returns>A Vector3 array of points in counter-clockwise order.</returns>
		public static Vector3[] toVector3Ccw(this Vertices _vertices, float _z = 0)
		{
			int count = _vertices.Count;
			Vector3[] points = new Vector3[count];
			for (int i = 0; i < count; i++)
			{
				// Every point gets the same z.
				points[i] = _vertices[i].toVector3(_z);
			}
			return points;
		}

		/// <summary>
		/// Returns a Vector3 array of points ordered right to left in counter-clockwise order, with the first point at the end of the array to close the shape.
		/// </summary>
		/// <returns>A Vector3 array of points in counter-clockwise order with the first point at the end.</returns>
		public static Vector3[] toVector3CcwClosed(this Vertices _vertices, float _z = 0)
		{
			int count = _vertices.Count;
			// One extra slot repeats the first point at the end, so a polyline through the array
			// returns to its start. For example, four vertices give five points.
			Vector3[] points = new Vector3[count + 1];
			for (int i = 0; i < count; i++)
			{
				points[i] = _vertices[i].toVector3(_z);
			}
			// An empty list fails here instead of returning an empty array.
			points[count] = _vertices[0].toVector3(_z);
			return points;
		}
		
		#endregion
	}
}
