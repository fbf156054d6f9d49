using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace Swing {
	public static class RendererExtensions {
		static MaterialPropertyBlock block;

		static MaterialPropertyBlock getBlock(Renderer _renderer) {
			if (block == null)
				block = new MaterialPropertyBlock();
			_renderer.GetPropertyBlock(block);
			return block;
		}

		public static void setColor(this Renderer _this, Color _color) {
			var b = getBlock(_this);
			b.SetColor("_Color", _color);
			_this.SetPropertyBlock(b);
		}

		/// <summary>
		/// Moves the main texture by _offset, keeping its scale.
		/// </summary>
		public static void setMainTextureOffset(this Renderer _this, Vector2 _offset) {
			var b = getBlock(_this);
			Vector4 st = b.GetVector("_MainTex_ST");
			if (st.x == 0f && st.y == 0f)
				st.x = st.y = 1f;
			b.SetVector("_MainTex_ST", new Vector4(st.x, st.y, _offset.x, _offset.y));
			_this.SetPropertyBlock(b);
		}

		public static void setMainTextureOffsetX(this Renderer _this, float _offsetX) {
			var b = getBlock(_this);
			Vector4 st = b.GetVector("_MainTex_ST");
			if (st.x == 0f && st.y == 0f)
				st.x = st.y = 1f;
			b.SetVector("_MainTex_ST", new Vector4(st.x, st.y, _offsetX, st.w));
			_this.SetPropertyBlock(b);
		}

		/// <summary>
		/// The world bounds of every renderer on the object and its children; invalid when there
		/// is none.
		/// </summary>
		public static MetaBounds getTotalRendererBounds(this GameObject _this, bool _includeInactive) {
			var result = new MetaBounds();
			foreach (var r in _this.GetComponentsInChildren<Renderer>(_includeInactive))
				result.Encapsulate(r.bounds);
			return result;
		}

		/// <summary>
		/// The GUI position of a world point: screen position with y measured from the top.
		/// </summary>
		public static Vector2 worldToGUIPoint(this Camera _this, Vector3 _worldPos) {
			Vector3 p = _this.WorldToScreenPoint(_worldPos);
			return new Vector2(p.x, Screen.height - p.y);
		}
	}

	public static class EngineExtensions {
		/// <summary>
		/// True when the state's short or full name hash is _hash.
		/// </summary>
		public static bool isName(this AnimatorStateInfo _this, int _hash) {
			return _this.shortNameHash == _hash || _this.fullPathHash == _hash;
		}

		public static void enableEmission(this ParticleSystem _this, bool _enabled) {
			var emission = _this.emission;
			emission.enabled = _enabled;
		}

		public static RenderTargetIdentifier getTemporaryRT(this CommandBuffer _this, int _nameId, int _width, int _height, int _depth, FilterMode _filter, RenderTextureFormat _format) {
			_this.GetTemporaryRT(_nameId, _width, _height, _depth, _filter, _format);
			return new RenderTargetIdentifier(_nameId);
		}

		/// <summary>
		/// The world position of the rectangle's lower corner.
		/// </summary>
		public static Vector2 worldOffsetMin(this RectTransform _this) {
			return _this.TransformPoint(_this.rect.min);
		}

		public static Vector2 worldOffsetMax(this RectTransform _this) {
			return _this.TransformPoint(_this.rect.max);
		}

		/// <summary>
		/// True when the world point lies inside the rectangle.
		/// </summary>
		public static bool contains(this RectTransform _this, Vector2 _worldPos) {
			return _this.rect.Contains(_this.InverseTransformPoint(_worldPos));
		}

		/// <summary>
		/// The world point brought back into the rectangle's world bounds on each axis, as on a
		/// torus: leaving past the right side comes back from the left.
		/// </summary>
		public static Vector2 wrap(this RectTransform _this, Vector2 _worldPos) {
			Vector2 min = _this.worldOffsetMin(), max = _this.worldOffsetMax();
			return new Vector2(min.x + Mathf.Repeat(_worldPos.x - min.x, max.x - min.x), min.y + Mathf.Repeat(_worldPos.y - min.y, max.y - min.y));
		}

		/// <summary>
		/// The mesh drawn: the MeshFilter's beside the renderer, or null.
		/// </summary>
		public static Mesh sharedMesh(this Renderer _this) {
			var filter = _this.GetComponent<MeshFilter>();
			return filter ? filter.sharedMesh : null;
		}
	}

	public static class ColorExtensions {
		public static Color32 multA(this Color32 _this, float _factor) {
			_this.a = (byte)Mathf.Clamp(Mathf.RoundToInt(_this.a * _factor), 0, 255);
			return _this;
		}

		/// <summary>
		/// "RRGGBBAA" in hexadecimal.
		/// </summary>
		public static string toHexa(this Color _this) {
			Color32 c = _this;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
		}

		public static void fill(this Texture2D _this, Color _color) {
			var pixels = new Color[_this.width * _this.height];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = _color;
			_this.SetPixels(pixels);
			_this.Apply();
		}
	}

	public static class RectExtensions {
		public static Rect fromPosSize(Vector2 _pos, Vector2 _size) {
			return new Rect(_pos.x, _pos.y, _size.x, _size.y);
		}

		/// <summary>
		/// Position and size both scaled, as a local rectangle seen through a scaled transform.
		/// </summary>
		public static Rect scale(this Rect _this, Vector2 _scale) {
			return new Rect(_this.x * _scale.x, _this.y * _scale.y, _this.width * _scale.x, _this.height * _scale.y);
		}

		public static Rect encapsulate(this Rect _this, Vector2 _point) {
			return Rect.MinMaxRect(Mathf.Min(_this.xMin, _point.x), Mathf.Min(_this.yMin, _point.y), Mathf.Max(_this.xMax, _point.x), Mathf.Max(_this.yMax, _point.y));
		}

		public static Rect encapsulate(this Rect _this, Rect _other) {
			return _this.encapsulate(_other.min).encapsulate(_other.max);
		}
	}

	public static class ListJoinExtensions {
		public static string Join(this IList _this, string _separator) {
			var builder = new StringBuilder();
			for (int i = 0; i < _this.Count; i++) {
				if (i > 0)
					builder.Append(_separator);
				builder.Append(_this[i]);
			}
			return builder.ToString();
		}
	}
}
