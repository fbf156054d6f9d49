using System;
using UnityEngine;

namespace Swing {

	/**
	 * Change GUI.matrix. This objet automatically restore the previous matrix when disposed
	 *
	 * using( new GUIMatrix() ) {
	 *     // draw GUI in a different referential
	 * }
	 * 
	 */
	public struct GUIMatrix : IDisposable {

		public GUIMatrix(Matrix4x4 _matrix) {
			prevMatrix = GUI.matrix;
			GUI.matrix = _matrix;	
		}

		public GUIMatrix(float _angleDeg, Vector2 _pivotPoint) {
			prevMatrix = GUI.matrix;
			// RotateAroundPivot composes with the current GUI.matrix instead of replacing it, so
			// nested scopes add up.
			GUIUtility.RotateAroundPivot(_angleDeg, _pivotPoint);
		}
		
		public GUIMatrix(Angle _angle, Vector2 _pivotPoint) {
			prevMatrix = GUI.matrix;
			GUIUtility.RotateAroundPivot(_angle.deg, _pivotPoint);
		}

		public GUIMatrix(Vector2 _scale, Vector2 _pivotPoint) {
			prevMatrix = GUI.matrix;
			GUIUtility.ScaleAroundPivot(_scale, _pivotPoint);
		}

		/// <summary>
		/// Restores the matrix captured at construction, so nested scopes must be disposed
		/// innermost first.
		/// </summary>
		public void Dispose() {
			GUI.matrix = prevMatrix;
		}

		private readonly Matrix4x4 prevMatrix;
	}
}
