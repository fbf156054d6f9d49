using UnityEngine;

namespace Swing.Geometry
{
	/// <summary>
	/// Holds the camera's limits for a region transition; it applies while its object is active.
	/// </summary>
	public abstract class CameraConstraint : MonoBehaviour
	{
	}
}
