using UnityEngine;

namespace ZaltaTia.Seasons {
	//================================================================================ 
	//            

    public enum GrantPowerMode {
        /// <summary>
        /// Add is 0 and the default mode.
        /// </summary>
        Add,
        Remove,
        Set,
        /// <summary>
        /// Unlocking a power adds it.
        /// </summary>
        Unlock = Add,
    }

}
