using UnityEngine;

namespace Swing {
	/// <summary>
	/// Bounds that start empty: the first encapsulated box replaces them instead of growing from
	/// the origin.
	/// </summary>
	public struct MetaBounds {
		public Bounds bounds;
		public bool isValid;

		public void Encapsulate(Bounds _bounds) {
			if (isValid) {
				bounds.Encapsulate(_bounds);
			}
			else {
				bounds = _bounds;
				isValid = true;
			}
		}

		public void Encapsulate(MetaBounds _bounds) {
			if (_bounds.isValid)
				Encapsulate(_bounds.bounds);
		}
	}
}
