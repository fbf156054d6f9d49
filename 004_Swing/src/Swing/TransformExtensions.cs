/*
 * Extension methods on Transform, Component and GameObject for reading and writing position, scale
 * and rotation about Z, mapping local bounds to world space, listing and destroying children, and
 * finding components. The single-axis setters read the whole vector, change one field and write it
 * back, because position, localPosition and localScale hand out copies. The component searches
 * fetch plain Component arrays and filter each one with an is T test, so T can be an interface.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing {
	public static class TransformExtensions {
		public static Vector2 position2d(this Transform _this) {
			// The implicit Vector3 to Vector2 conversion drops z.
			return _this.position;
		}

		/// <summary>
		/// Sets x and y, keeping z.
		/// </summary>
		public static void position2d(this Transform _this, Vector2 _position) {
			_this.position = new Vector3(_position.x, _position.y, _this.position.z);
		}

		public static float positionX(this Transform _this) {
			return _this.position.x;
		}

		public static void positionX(this Transform _this, float _x) {
			Vector3 p = _this.position;
			p.x = _x;
			_this.position = p;
		}

		public static float positionY(this Transform _this) {
			return _this.position.y;
		}

		public static void positionY(this Transform _this, float _y) {
			Vector3 p = _this.position;
			p.y = _y;
			_this.position = p;
		}

		public static float positionZ(this Transform _this) {
			return _this.position.z;
		}

		public static void positionZ(this Transform _this, float _z) {
			Vector3 p = _this.position;
			p.z = _z;
			_this.position = p;
		}

		public static Vector2 localPosition2d(this Transform _this) {
			return _this.localPosition;
		}

		public static void localPosition2d(this Transform _this, Vector2 _position) {
			_this.localPosition = new Vector3(_position.x, _position.y, _this.localPosition.z);
		}

		public static void localPositionY(this Transform _this, float _y) {
			Vector3 p = _this.localPosition;
			p.y = _y;
			_this.localPosition = p;
		}

		public static Vector2 localScale2d(this Transform _this) {
			return _this.localScale;
		}

		public static void localScale2d(this Transform _this, Vector2 _scale) {
			_this.localScale = new Vector3(_scale.x, _scale.y, _this.localScale.z);
		}

		public static void localScaleX(this Transform _this, float _x) {
			Vector3 s = _this.localScale;
			s.x = _x;
			_this.localScale = s;
		}

		/// <summary>
		/// The local Y axis expressed in the parent's space.
		/// </summary>
		public static Vector3 localUp(this Transform _this) {
			return _this.localRotation * Vector3.up;
		}

		/// <summary>
		/// Turns the transform about its local Z so its Y axis points along _up in the parent's
		/// space.
		/// </summary>
		public static void localUp(this Transform _this, Vector3 _up) {
			// Atan2(-x, y) is the angle from +Y to _up, counter-clockwise: (0,1) gives 0°, (-1,0)
			// gives 90°, (1,0) gives -90°. The length of _up does not matter, and any X or Y
			// rotation is replaced.
			_this.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(-_up.x, _up.y) * Mathf.Rad2Deg);
		}

		public static Vector3 localRight(this Transform _this) {
			return _this.localRotation * Vector3.right;
		}

		public static void localRight(this Transform _this, Vector3 _right) {
			// Atan2(y, x) is the angle of _right from +X: (0,1) gives 90°, (-1,0) gives 180°.
			_this.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(_right.y, _right.x) * Mathf.Rad2Deg);
		}

		/// <summary>
		/// The world rotation about Z, in radians.
		/// </summary>
		public static float angle(this Transform _this) {
			// eulerAngles.z lies in [0, 360), so the result lies in [0, 2π): a rotation of -30°
			// reads back as about 5.76.
			return _this.eulerAngles.z * Mathf.Deg2Rad;
		}

		public static void angle(this Transform _this, float _rad) {
			// This writes the world rotation, so any X or Y rotation is lost.
			_this.rotation = Quaternion.Euler(0f, 0f, _rad * Mathf.Rad2Deg);
		}

		public static void angle(this Transform _this, Angle _angle) {
			_this.rotation = _angle.toQuaternion();
		}

		public static void setLocalIdentity(this Transform _this) {
			_this.localPosition = Vector3.zero;
			_this.localRotation = Quaternion.identity;
			_this.localScale = Vector3.one;
		}

		/// <summary>
		/// The world box holding the local box _bounds once transformed.
		/// </summary>
		public static Bounds transformBounds(this Transform _this, Bounds _bounds) {
			Vector3 c = _bounds.center;
			Vector3 e = _bounds.extents;
			// The box starts with zero size at the transformed centre, so it grows only from
			// transformed points.
			var result = new Bounds(_this.TransformPoint(c), Vector3.zero);
			for (int i = 0; i < 8; i++) {
				// Bits 0, 1 and 2 of i pick the sign of the x, y and z extents, so i from 0 to 7
				// visits all eight corners: i = 5 (binary 101) gives (+x, -y, +z). Enclosing every
				// corner keeps rotation and scale covered.
				var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				result.Encapsulate(_this.TransformPoint(c + corner));
			}
			return result;
		}

		public static Vector3 transformScale(this Transform _this, Vector3 _scale) {
			// The scales are multiplied axis by axis, with no account taken of rotation.
			return Vector3.Scale(_this.lossyScale, _scale);
		}

		public static Quaternion transformRotation(this Transform _this, Quaternion _rotation) {
			return _this.rotation * _rotation;
		}

		public static Transform[] getChildren(this Transform _this) {
			var result = new Transform[_this.childCount];
			for (int i = 0; i < result.Length; i++)
				result[i] = _this.GetChild(i);
			return result;
		}

		public static T castTo<T>(this Transform _this) where T : Transform {
			// This is a plain cast, so it throws InvalidCastException when the transform is not a
			// T.
			return (T)_this;
		}

		public static bool isFlippedX(this Transform _this) {
			return _this.lossyScale.x < 0f;
		}

		public static bool isLocalFlippedX(this Transform _this) {
			return _this.localScale.x < 0f;
		}

		public static void destroyChildren(this Transform _this) {
			// The loop counts down, so indices of children not yet reached stay valid.
			// Object.Destroy takes effect at the end of the frame, so the children remain during
			// the loop.
			for (int i = _this.childCount - 1; i >= 0; i--)
				Object.Destroy(_this.GetChild(i).gameObject);
		}
	}

	public static class ComponentExtensions {
		static T find<T>(Transform _from) where T : class {
			// Each level's components are all checked before moving to the parent. Passing the
			// root, or starting from null as with a root object's parent, gives null.
			for (Transform t = _from; t != null; t = t.parent) {
				foreach (var c in t.GetComponents<Component>()) {
					if (c is T found)
						return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The first T on the parents, nearest first.
		/// </summary>
		public static T getComponentInAncestors<T>(this Component _this) where T : class {
			// Starting at the parent leaves this object's own components out.
			return find<T>(_this.transform.parent);
		}

		public static T getComponentInAncestorsOrSelf<T>(this Component _this) where T : class {
			return find<T>(_this.transform);
		}

		/// <summary>
		/// Every T on this object and its children, T being a component or an interface.
		/// </summary>
		public static T[] getComponentsInChildren<T>(this Component _this, bool _includeInactive) where T : class {
			return getComponentsInChildren<T>(_this.gameObject, _includeInactive);
		}

		public static T[] getComponentsInChildren<T>(this GameObject _this, bool _includeInactive) where T : class {
			var result = new List<T>();
			// Unity's GetComponentsInChildren includes the object itself as well as its
			// descendants.
			foreach (var c in _this.GetComponentsInChildren<Component>(_includeInactive)) {
				if (c is T found)
					result.Add(found);
			}
			return result.ToArray();
		}

		public static T getComponentInChildren<T>(this GameObject _this, bool _includeInactive) where T : class {
			foreach (var c in _this.GetComponentsInChildren<Component>(_includeInactive)) {
				if (c is T found)
					return found;
			}
			return null;
		}

		public static T addComponent<T>(this GameObject _this) where T : Component {
			return _this.AddComponent<T>();
		}

		public static void setLayerRecursively(this GameObject _this, int _layer) {
			// The object is set first, then each child recursively, so the whole hierarchy below
			// takes _layer.
			_this.layer = _layer;
			foreach (Transform child in _this.transform)
				child.gameObject.setLayerRecursively(_layer);
		}

		/// <summary>
		/// The filter's shared mesh, created first if it has none.
		/// </summary>
		public static Mesh initSharedMesh(this MeshFilter _this) {
			// The ! uses Unity's null test, so a destroyed mesh also counts as missing and is
			// replaced.
			if (!_this.sharedMesh)
				_this.sharedMesh = new Mesh();
			return _this.sharedMesh;
		}

		public static int getInstanceIdOrZero(this GameObject _this) {
			// Unity's overloaded != makes a destroyed object also give 0.
			return _this != null ? _this.GetInstanceID() : 0;
		}
	}
}
