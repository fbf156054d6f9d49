using System;
using UnityEngine;

namespace Swing {
	
	/** Valorize a GUI content color and restore the previously set after this object is disposed */
	public struct GUIContentColor : IDisposable {
		
		public GUIContentColor(Color _color) {
			prevColor = GUI.contentColor;
			GUI.contentColor = _color;
		}
		
		/// <summary>
		/// As with GUIColor, nested scopes must be disposed innermost first to restore correctly.
		/// </summary>
		public void Dispose() {
			GUI.contentColor = prevColor;
		}
		
		private readonly Color prevColor;
	}
}
