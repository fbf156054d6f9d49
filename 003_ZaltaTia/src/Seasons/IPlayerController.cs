using UnityEngine;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IPlayerController {
		bool isFacingRight { get; }
		Vector2 actualVelocity { get; }
		/// <summary>
		/// How far the fixture under the controller moved this frame.
		/// </summary>
		Vector2 fixtureDelta { get; }
		StickOnShape stick { get; }
	}
}
