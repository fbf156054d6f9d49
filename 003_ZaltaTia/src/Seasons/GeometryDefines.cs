/*
 * Numbers the gameplay branches A to E as 0 to 4, and lists the camera zone orientations.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
    public enum BranchId
    {
		[ZaltaTia.Label("A - Bear",null)]
		A,
		[ZaltaTia.Label("B - Crane",null)]
		B,
		[ZaltaTia.Label("C - Eel",null)]
		C,
		[ZaltaTia.Label("D - Cicada",null)]
		D,
		[ZaltaTia.Label("E - Other",null)]
		E,
		/// <summary>
		/// No branch: global quests ignore the branch they are given.
		/// </summary>
		Invalid = -1,
		/// <summary>
		/// These three names are aliases of Invalid, all -1, so they compare equal to it and to
		/// each other.
		/// </summary>
		InvalidOrUnset = Invalid,
		Any = Invalid,
		None = Invalid,
    }
	
	//--------------------------------------------------------------------------------
	//
    public enum CameraZoneOrientation {
		None,
		Vertical,
		Horizontal
    }

}
