using FarseerPhysics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using UnityEngine;

namespace Swing.Farseer
{
	/// <summary>
	/// Extenstion functions for FarseerPhysics.Collision.Shapes.PolygonShape, including functions for initializing the shape.
	/// </summary>
	public static class PolygonShapeExtensions
	{
		/// <summary>
		/// Initializes a vertex list with position vectors.
		/// </summary>
		/// <param name="_pt1">First point, back left (ccw).</param>
		/// <param name="_pt2">Second point, front left (ccw).</param>
		/// <param name="_pt3">Third point, front right (ccw).</param>
		/// <param name="_pt4">Fourth point, back right (ccw).</param>
		public static void init(this PolygonShape _this, Microsoft.Xna.Framework.Vector2 _pt1, Microsoft.Xna.Framework.Vector2 _pt2, Microsoft.Xna.Framework.Vector2 _pt3, Microsoft.Xna.Framework.Vector2 _pt4)
		{
			// The list is filled first and assigned once at the end, so the shape receives all
			// four corners in a single assignment.
			_this.ShapeType = ShapeType.Polygon;
			_this._radius = Settings.PolygonRadius;

			// Capacity 4 matches the four corners added below.
			Vertices vertices = new Vertices(4);
			vertices.Add(_pt1);
			vertices.Add(_pt2);
			vertices.Add(_pt3);
			vertices.Add(_pt4);

			_this.Vertices = vertices;
		}

		/// <summary>
		/// Initializes a vertex list with a Size vector, centered on the origin.
		/// </summary>
		/// <param name="_size">The full size of the box; it is halved to get the corner positions.</param>
		public static void init(this PolygonShape _this, Vector2 _size)
		{
			_this.ShapeType = ShapeType.Polygon;
			_this._radius = Settings.PolygonRadius;

			Vertices vertices = new Vertices(4);

			// For a size of (2, 1), the half size is (1, 0.5), giving corners (-1, -0.5), (1,
			// -0.5), (1, 0.5) and (-1, 0.5).
			Vector2 sizeHalf = _size * 0.5f;

			// The corners run bottom left, bottom right, top right, top left, which is
			// counter-clockwise with y pointing up.
			vertices.Add(new Microsoft.Xna.Framework.Vector2(-sizeHalf.x, -sizeHalf.y));
			vertices.Add(new Microsoft.Xna.Framework.Vector2(sizeHalf.x, -sizeHalf.y));
			vertices.Add(new Microsoft.Xna.Framework.Vector2(sizeHalf.x, sizeHalf.y));
			vertices.Add(new Microsoft.Xna.Framework.Vector2(-sizeHalf.x, sizeHalf.y));

			_this.Vertices = vertices;
		}

		/// <summary>
		/// Initializes a vertex list with RectTransfrom values.
		/// </summary>
		/// <param name="_rectTransform">RectTransform whose rect, scaled by its lossy scale, gives the corners.</param>
		public static void init(this PolygonShape _this, RectTransform _rectTransform)
		{
			_this.ShapeType = ShapeType.Polygon;
			_this._radius = Settings.PolygonRadius;

			Vertices vertices = new Vertices(4);

			// The rect is in the RectTransform's local space, relative to its pivot, so the box is
			// placed around the pivot rather than the world position.
			Rect rect = _rectTransform.rect.scale(_rectTransform.lossyScale);
			
			// Min-min, max-min, max-max, min-max: the same counter-clockwise corner order as the
			// size overload.
			vertices.Add(new Microsoft.Xna.Framework.Vector2(rect.xMin, rect.yMin));
			vertices.Add(new Microsoft.Xna.Framework.Vector2(rect.xMax, rect.yMin));
			vertices.Add(new Microsoft.Xna.Framework.Vector2(rect.xMax, rect.yMax));
			vertices.Add(new Microsoft.Xna.Framework.Vector2(rect.xMin, rect.yMax));
			
			_this.Vertices = vertices;
		}
	}
}
