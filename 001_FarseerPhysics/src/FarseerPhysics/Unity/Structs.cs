using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using ZaltaTia.Seasons;
using UnityEngine;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Unity
{
	/// <summary>
	/// Struct returned by World.rayCast() used to store results of the raycast.
	/// </summary>
	public struct RayCastResult
	{
		/// <summary>
		/// A default-constructed result has success false, fixture null and index 0.
		/// </summary>
		public bool success;

		public Fixture fixture;
		/// <summary>
		/// The child index of the fixture, matching the _index passed to RayCastCallback.
		/// </summary>
		public int index;

		public float toi;
		public Vector2 posAtTOI;
		public Vector2 normalAtTOI;
	}
	
   /// <summary>
   /// Struct passed to World.rayCast() that sets the raycast's parameters.
   /// </summary>
	public struct RayCastParams
	{
		public Vector2 startPos;
		public Vector2 endPos;
		public float depth;

		public CollisionGroupCategories collisionGroup;

		public RayCastCallback callback;
	}

	/// <summary>
	/// Function type supplied to World.rayCast() calls. Return false to early exit, true to continue.
	/// </summary>
	/// <param name="_fixture">Fixture collided with.</param>
	/// <param name="_index">Child index of _fixture on the collided shape.</param>
	/// <returns>False to terminate the ray-cast, true to continue.</returns>
	public delegate bool RayCastCallback(Fixture _fixture, int _index);

	/// <summary>
	/// Struct used to store collision information.
	/// </summary>
	public struct CollisionInfo
	{
		public Vector2 point;
		public Vector2 normal;
		public Fixture fixture;
		public int childIndex;
	}

	/// <summary>
	/// Struct returned by World.shapeCast() used to store results of the shape cast.
	/// </summary>
	public struct ShapeCastResult
	{
		/// <summary>
		/// Unlike RayCastResult, no normal is reported.
		/// </summary>
		public bool success;
		public Vector2 posAtTOI;
		public float toi;
		public Fixture fixture;
		public int index;
	}

	/// <summary>
	/// Function type supplied to World.shapeCast() calls. Return false to early exit, true to continue.
	/// </summary>
	/// <param name="_fixture">Fixture collided with.</param>
	/// <param name="_childIndex">Child index of _fixture on the collided shape.</param>
	/// <returns>False to terminate the shape cast, true to continue.</returns>
	public delegate bool ShapeCastCallback(Fixture _fixture, int _childIndex);

	
   /// <summary>
   /// Struct used to store shape collision parameters.
   /// </summary>
	public struct ShapeCollisionParams
	{
		public Vector2 pos;
		public float depth;
		public Shape shape;

		/// <summary>
		/// A default-constructed struct leaves the callback null.
		/// </summary>
		public ShapeCollisionCallback callback;

		public Category filterCategory;
		/// <summary>
		/// In a default-constructed struct this is false and filterCategory is the zero Category,
		/// so a filter has to be set explicitly.
		/// </summary>
		public bool useFilterCategory;
	}

   /// <summary>
   /// Function type supplied with ShapeCollisionParams. Return false to early exit, true to continue.
   /// </summary>
   /// <param name="_fixture">Fixture collided with.</param>
   /// <param name="_childIndex">Child index of _fixture on the collided shape.</param>
   /// <returns>False to terminate the shape collision query, true to continue.</returns>
   public delegate bool ShapeCollisionCallback(Fixture _fixture, int _childIndex);
}
