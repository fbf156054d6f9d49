using UnityEngine;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ICameraSubject {
		/// <summary>
		/// The area the camera keeps in frame, in world units.
		/// </summary>
		Rect rect { get; }
		Vector3 position { get; }
		Vector2 position2D { get; }
		/// <summary>
		/// Set while the owner registers and unregisters the subject itself.
		/// </summary>
		bool disableAutoRegister { get; set; }
		string name { get; }

		void onRegister();
		void onUnregister();
		void onTeleport();
	}
}
