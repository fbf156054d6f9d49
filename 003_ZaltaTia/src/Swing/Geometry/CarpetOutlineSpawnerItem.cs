/*
 * Abstract edit-mode behaviour base with no members of its own.
 */
using UnityEngine;
using ZaltaTia;

namespace Swing.Geometry {
	[ExecuteInEditMode]
	public abstract class CarpetOutlineSpawnerItem : BaseMonoBehaviour {
		
	}
}
