using System;
using UnityEngine;

namespace Swing {
	
	/** Valorize a GUI color and restore the previously set after this object is disposed */
	public struct GUIColor : IDisposable {
		
		public GUIColor(Color _color) {
			prevColor = GUI.color;
			GUI.color = _color;
		}
		
		/// <summary>
		/// Nested scopes must be disposed innermost first to restore correctly.
		/// </summary>
		public void Dispose() {
			GUI.color = prevColor;
		}
		
		private readonly Color prevColor;
	}
}
