/*
 * Scrolls the main texture of every listed renderer by one shared offset that accumulates each
 * frame.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	public abstract class UvScroll : BaseMonoBehaviour {

		// ================================================================================================================ //
		// --- VARIABLES -------------------------------------------------------------------------------------------- //
		// ================================================================================================================ //
		private Vector2 uvOffset;

		public Renderer[] renderers;

		public Vector2 uvScroll;


		// ================================================================================================================ //
		// --- UNITY CALLBACKS -------------------------------------------------------------------------------------- //
		// ================================================================================================================ //
		protected override void Update() {
			base.Update();
			// The offset moves against uvScroll at uvScroll units per second. Example: uvScroll
			// (0.5, 0) shifts it by -0.5 in x each second. It is not wrapped and keeps
			// accumulating.
			uvOffset -= uvScroll * Time.deltaTime;
			foreach(Renderer r in renderers) {
				r.setMainTextureOffset(uvOffset);
			}
		}
	}
}
