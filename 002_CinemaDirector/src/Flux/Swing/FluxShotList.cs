/*
 * Holds the shot array that each FluxShot scans to switch shots exclusively.
 */
using UnityEngine;

namespace Flux.Swing
{
	public class FluxShotList : MonoBehaviour
	{
		public FluxShot[] shots;
	}
}
