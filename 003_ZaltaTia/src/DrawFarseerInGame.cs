/*
 * Draws Farseer outlines in the game view as GL lines. Each public polyline overload reduces a
 * Body, Fixture or Transform to a local matrix and a rotation angle. The private polyline pushes
 * that matrix and passes the points to one of four builders, chosen by DrawEdgeMode. The builders
 * copy points into shared static buffers. Colored modes label each segment as floor, wall or
 * ceiling by its world-space direction, and edge modes also add a short normal tick per segment.
 * setContext and resetContext swap the colors and angle limits used for that labelling, and the
 * change lasts for later draws until it is swapped again.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FarseerPhysics.Dynamics;
using UnityEngine;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using UnityGL = UnityEngine.GL;
using Vector2 = Microsoft.Xna.Framework.Vector2;



namespace ZaltaTia
{
/// <summary>
/// Этот класс не ассоциируется с Unity engine, поэтому не стоит обвязывать его компонентом.
/// Ему нужно просто вызвать метод <see cref="DrawFarseerInGame.polyline(IList{Vector2}, Body, float, DrawEdgeMode, bool)"/> из <see cref="MonoBehaviour.OnRenderObject"/>.
/// </summary>
public static class DrawFarseerInGame
{
	// color
	static readonly Color  stickColorFloor   = Color.green;
	static readonly Color  stickColorWall    = new Color(1, 0.5f, 0);
	static readonly Color  stickColorCeiling = Color.red;
	static readonly Color cameraColorFloor   = Color.blue;
	static readonly Color cameraColorWall    = Color.yellow;
	static readonly Color cameraColorCeiling = Color.blue;

	/// <summary>
	/// Active palette read by getEdgeColor; it starts as the stick palette and is replaced by
	/// setContext or resetContext.
	/// </summary>
	static Color  colorFloor = stickColorFloor;
	static Color   colorWall = stickColorWall;
	static Color colorCeiling = stickColorCeiling;

	// angle limit in rad
	static float floorAngle = 30f * Mathf.Deg2Rad;
	static float  wallAngle = 60f * Mathf.Deg2Rad;

	

	/// <summary>
	/// Only CollisionGroup.Camera selects the camera palette and the wider limits (floor 70°, wall
	/// 80°); any other group makes this call the same as resetContext.
	/// </summary>
	public static void setContext(CollisionGroup _collisionGroup)
	{
		if (_collisionGroup != CollisionGroup.Camera)
		{
			resetContext();
			return;
		}

		colorFloor   = cameraColorFloor;
		colorWall    = cameraColorWall;
		colorCeiling = cameraColorCeiling;

		floorAngle = 70f  * Mathf.Deg2Rad;
		 wallAngle = 80f  * Mathf.Deg2Rad;
	}

	public static void resetContext()
	{
		colorFloor   = stickColorFloor;
		colorWall    = stickColorWall;
		colorCeiling = stickColorCeiling;

		floorAngle = 30f * Mathf.Deg2Rad;
		 wallAngle = 60f * Mathf.Deg2Rad;
	}

	/// <summary>
	/// Определяет тип поверхности, по матем. углу, измеряемому против часовой стрелки от положительного направления оси ОУ.
	/// <para/> Входной угол предполагается нормированным, иначе от перехода через 360 - может быть неправильная работа метода! 
	/// </summary>
	static Color getEdgeColor(float _angleRad)
	{
		// With the camera limits the bands are floor below 70°, wall to 100°, ceiling to 260°,
		// wall to 290° and floor above that. For example, a 50° segment is floor for the camera
		// but wall by default, and a 200° segment is ceiling in both contexts.
		if (_angleRad < floorAngle)					return colorFloor;	// default: 30 (deg)
		if (_angleRad < Mathf.PI - wallAngle)		return colorWall;	// default: 120
		if (_angleRad < Mathf.PI + wallAngle)		return colorCeiling;// default: 240
		if (_angleRad < 360 * Mathf.Deg2Rad - floorAngle) return colorWall;	// default: 330

		// else { _angleRad >= 360 * Mathf.Deg2Rad - floorAngle }
		return colorFloor;// default: 330
	}

	static void polyline(IList<Vector2> _edges,
                         Matrix4x4 _matrix,
						 float _bodyAngle,
						 DrawEdgeMode _mode = DrawEdgeMode.ColoredEdge,
						 bool _close = false)
	{
		// The pushed matrix is popped even when the mode matches no case, which draws nothing.
		Handles.beginMatrix(_matrix);
		
		switch(_mode)
		{
			case DrawEdgeMode.ColoredEdge:  polyedgeColored  (_edges, _bodyAngle, _close); break;
			case DrawEdgeMode.Edge:         polyedgeUncolored(_edges,             _close); break;
			case DrawEdgeMode.ColoredLine:  polylineColored  (_edges, _bodyAngle, _close); break;
			case DrawEdgeMode.Line:         polylineUncolored(_edges,             _close); break;
		}

		Handles.endMatrix();
	}

	
	/// <summary>
	/// Рисует все ребра списка <paramref name="_edges"/>.
	/// <para/> Метод вызывать строго из <see cref="MonoBehaviour.OnRenderObject"/>!
	/// <para/>
	/// _close - замкнуть линию, соединив крайние точки.
	/// </summary>
	public static void polyline(IList<Vector2> _edges,
                                Body _body,
                                float _z,
                                DrawEdgeMode _mode = DrawEdgeMode.ColoredEdge,
                                bool _close = false)
	{
		// The body's angle is passed on so that segment colors follow the body's rotation, not
		// just its local shape.
		polyline(_edges, _body.getMatrix(_z), _body.angle, _mode, _close);
	}

	/// <summary>
	/// Рисует все ребра списка <paramref name="_edges"/>.
	/// <para/> Метод вызывать строго из <see cref="MonoBehaviour.OnRenderObject"/>!
	/// <para/>
	/// _close - замкнуть линию, соединив крайние точки.
	/// </summary>
	public static void polyline(IList<Vector2> _edges,
                                Fixture _fixture,
                                DrawEdgeMode _mode = DrawEdgeMode.ColoredEdge,
                                bool _close = false)
	{
		polyline(_edges, _fixture.matrix, _fixture.angle, _mode, _close);
	}

	/// <summary>
	/// Рисует все ребра списка <paramref name="_edges"/>.
	/// <para/> Метод вызывать строго из <see cref="MonoBehaviour.OnRenderObject"/>!
	/// <para/>
	/// _close - замкнуть линию, соединив крайние точки.
	/// </summary>
	public static void polyline(IList<Vector2> _edges,
                                Transform _transform,
                                DrawEdgeMode _mode = DrawEdgeMode.ColoredEdge,
                                bool _close = false)
	{
		// Uses the matrix extension below, which leaves out the transform's scale.
		polyline(_edges, _transform.matrix(), _transform.angle(), _mode, _close);
	}
	

	static void polylineUncolored(IList<Vector2> _edges, bool _close)
	{
		// close line -> one more point
		int	count = _edges.Count;
		int total = _close ? count +1 : count;
		// Only the first total entries of the shared buffer are drawn, so anything left beyond
		// them from earlier calls is ignored.
		ArrayExtensions.grow(ref tmpPoints, total);
		
		for (int i = 0; i < count; i++)
		{
			tmpPoints[i] = _edges[i];
		}

		// Closing repeats the first point so that the final segment returns to the start.
		if(_close) tmpPoints[total-1] = tmpPoints[0];

		Handles.DrawPolyLine(tmpPoints, total);
	}

	static void polylineColored(IList<Vector2> _edges, float _bodyAngle, bool _close)
	{
		int total;
        int another, pref;
	
		// Closed mode starts the walk at the last point, so the first segment built is last→first,
		// stored at index Count-1. Open mode starts at point 0 and builds Count-1 segments. For
		// example, 3 closed points give total 4, slots written in the order 2, 0, 1, and then slot
		// 3 copies slot 0.
		if (_close)
		{
			total   = _edges.Count + 1;
            another = _edges.Count - 1;
            pref    = 0;
		}
		else
		{
			total   = _edges.Count;
            another = 0;
            pref    = 1;
		}

		ArrayExtensions.grow(ref tmpPoints, total);
		ArrayExtensions.grow(ref tmpColors, total - 1);

		UnityEngine.Vector2 edge1, edge2, norm;
		float angle;

		// first one
		edge1 = _edges[another];

		// Each pass stores the start point of segment edge1→edge2 and its color at the same index,
		// so segment k runs from tmpPoints[k] to tmpPoints[k+1] with tmpColors[k]. _edges needs at
		// least one point, because it is indexed before the loop.
		for (int i = 0; i < total-1; i++)
		{
			edge2 = _edges[pref];

			norm = (edge2 - edge1).normalized;

			tmpPoints[another] = edge1;
            // Adding the body rotation judges the segment in world space; the result is wrapped
            // because getEdgeColor expects a normalized angle.
            angle = (norm.getAngleFast() + _bodyAngle).wrapAngle2Pi();
			tmpColors[another] = getEdgeColor(angle);

			edge1   = edge2;
			another = pref;
			pref++;
		}

		// last one and close
		tmpPoints[total - 1] = _close ? tmpPoints[0] : (Vector3)edge1;
		
		Handles.DrawPolyLine(tmpPoints, tmpColors, total);
	}

	static void polyedgeUncolored(IList<Vector2> _edges, bool _close)
	{
		int total;
        int another, pref;

		if (_close)
		{
			total   = _edges.Count + 1;
            another = _edges.Count - 1;
            pref    = 0;
		}
		else
		{
			total   = _edges.Count;
            another = 0;
            pref    = 1;
		}
		
		ArrayExtensions.grow(ref tmpPoints, total);
		ArrayExtensions.grow(ref tmpNormals, total - 1);
		
		UnityEngine.Vector2 edge1, edge2, norm;
		float length = .25f;// normal length

		// first one
		edge1 = _edges[another];

		for (int i = 0; i < total-1; i++)
		{
			edge2 = _edges[pref];

			norm = (edge2 - edge1).normalized;

			tmpPoints[another] = edge1;
			// Each normal tick is 0.25 units long and perpendicular to its segment; DrawPolyEdge
			// draws it from the segment's midpoint.
			tmpNormals[another]  = norm.perpendicular() * length;

			edge1   = edge2;
			another = pref;
			pref++;
		}

		// last one and close
		tmpPoints[total - 1] = _close ? tmpPoints[0] : (Vector3)edge1;
		
		Handles.DrawPolyEdge(tmpPoints, tmpNormals, total);
	}

	/// <summary>
	/// Same index walk as polylineColored, filling points, normals and colors in step, so index k
	/// describes one segment in all three buffers.
	/// </summary>
	static void polyedgeColored(IList<Vector2> _edges, float _bodyAngle, bool _close)
	{
		int total;
        int another, pref;

		if (_close)
		{
			total   = _edges.Count + 1;
            another = _edges.Count - 1;
            pref    = 0;
		}
		else
		{
			total   = _edges.Count;
            another = 0;
            pref    = 1;
		}
		
		ArrayExtensions.grow(ref tmpPoints, total);
		ArrayExtensions.grow(ref tmpNormals, total - 1);
		ArrayExtensions.grow(ref tmpColors, total - 1);
		
		UnityEngine.Vector2 edge1, edge2, norm;
		float angle;
		float length = .25f;// normal length

		// first one
		edge1 = _edges[another];

		for (int i = 0; i < total-1; i++)
		{
			edge2 = _edges[pref];

			norm = (edge2 - edge1).normalized;

			tmpPoints[another] = edge1;
			tmpNormals[another]  = norm.perpendicular() * length;

            angle = (norm.getAngleFast() + _bodyAngle).wrapAngle2Pi();
			tmpColors[another] = getEdgeColor(angle);
			
			edge1   = edge2;
			another = pref;
			pref++;
		}

		// last one and close
		tmpPoints[total - 1] = _close ? tmpPoints[0] : (Vector3)edge1;

		Handles.DrawPolyEdge(tmpPoints, tmpNormals, tmpColors, total);
	}
	

	/// <summary>
	/// Unit scale means only position and rotation reach the drawn points, not the transform's
	/// scale.
	/// </summary>
	static Matrix4x4 matrix(this Transform _transform)
	{
		// обязательно, иначе будет эффект анимации бикса
		return Matrix4x4.TRS(_transform.position, _transform.rotation, Vector3.one);
	}


	/// <summary>
	/// Scratch buffers shared by every builder, so each draw overwrites the data of the previous
	/// one; they start at 100 entries.
	/// </summary>
	static Vector3[] tmpPoints = new Vector3[100], tmpNormals = new Vector3[100];
	static Color[] tmpColors = new Color[100];

	static class Handles
	{
		public static Color color     = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		static readonly Stack<Matrix4x4> matrixStack = new Stack<Matrix4x4>();
		/// <summary>
		/// The material is read from Manager.data once, when Handles is first initialized.
		/// </summary>
		static readonly Material wireMaterial = Manager.data.render.gizmoWire;


		/// <summary>
		/// This replaces the current matrix rather than multiplying it, and saves the old one for
		/// endMatrix to restore. Stack.Pop throws on an empty stack, so every beginMatrix needs a
		/// matching endMatrix.
		/// </summary>
		public static void beginMatrix(Matrix4x4 _localMatrix)
		{
			matrixStack.Push(matrix);

			matrix = _localMatrix;
		}
		public static void endMatrix()
		{
			matrix = matrixStack.Pop();
		}


		static void ApplyWireMaterial()
		{
			// Binds pass 0 of the wire material so the GL lines that follow are drawn with it.
			wireMaterial.SetPass(0);
		}

		public static void DrawPolyLine(Vector3[] _points, int _pointCount)
		{
			ApplyWireMaterial();

			UnityGL.PushMatrix();
			// MultMatrix combines the local matrix with the current GL matrix; PushMatrix and
			// PopMatrix keep that change from affecting later drawing.
			UnityGL.MultMatrix(matrix);

			// GL.LINES draws independent vertex pairs, so each segment sends both of its endpoints
			// and shared points are sent twice.
			UnityGL.Begin(UnityGL.LINES);

			UnityGL.Color(color);

			for (int i = 0; i < _pointCount - 1; i++)
			{
				UnityGL.Vertex(_points[i]);
				UnityGL.Vertex(_points[i + 1]);
			}

			UnityGL.End();

			UnityGL.PopMatrix();
		}
		public static void DrawPolyLine(Vector3[] _points, [NotNull] Color[] _colors, int _pointCount)
		{
			ApplyWireMaterial();

			UnityGL.PushMatrix();
			UnityGL.MultMatrix(matrix);

			UnityGL.Begin(UnityGL.LINES);

			for (int i = 0; i < _pointCount - 1; i++)
			{
				// GL.Color applies to the vertices that follow, so segment i takes color i.
				UnityGL.Color(_colors[i]);

				UnityGL.Vertex(_points[i]);
				UnityGL.Vertex(_points[i + 1]);
			}

			UnityGL.End();

			UnityGL.PopMatrix();
		}

		public static void DrawPolyEdge(Vector3[] _points, [NotNull] Vector3[] _normals, int _pointCount)
		{
			ApplyWireMaterial();

			UnityGL.PushMatrix();
			UnityGL.MultMatrix(matrix);

			UnityGL.Begin(UnityGL.LINES);
			UnityGL.Color(color);

			Vector3 p1, p2, cp, norm;

			for (int i = 0; i < _pointCount - 1; i++)
			{
				p1 = _points[i];
				p2 = _points[i + 1];

				// Each edge also adds a second line, from the segment midpoint to the midpoint
				// plus the normal.
				cp = (p1 + p2) * 0.5f;

				norm = _normals[i];

				UnityGL.Vertex(p1);
				UnityGL.Vertex(p2);

				UnityGL.Vertex(cp);
				UnityGL.Vertex(cp + norm);
			}
			
			UnityGL.End();

			UnityGL.PopMatrix();
		}
		public static void DrawPolyEdge(Vector3[] _points, [NotNull] Vector3[] _normals, [NotNull] Color[] _colors, int _pointCount)
		{
			ApplyWireMaterial();

			UnityGL.PushMatrix();
			UnityGL.MultMatrix(matrix);

			UnityGL.Begin(UnityGL.LINES);

			Vector3 p1, p2, cp, norm;

			for (int i = 0; i < _pointCount - 1; i++)
			{
				UnityGL.Color(_colors[i]);
				
				p1 = _points[i];
				p2 = _points[i + 1];

				cp = (p1 + p2) * 0.5f;

				norm = _normals[i];

				UnityGL.Vertex(p1);
				UnityGL.Vertex(p2);

				UnityGL.Vertex(cp);
				UnityGL.Vertex(cp + norm);
			}

			UnityGL.End();

			UnityGL.PopMatrix();
		}
	}

	/// <summary>
	/// Edge modes add normal ticks; Colored modes tint each segment by direction, while the others
	/// use Handles.color.
	/// </summary>
	public enum DrawEdgeMode { Line, ColoredLine, Edge, ColoredEdge }
}
}
