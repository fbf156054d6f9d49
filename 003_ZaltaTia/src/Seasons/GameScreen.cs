/*
 * Lists the top-level screens; None is -1 and the others are 0 to 2.
 */
using UnityEngine;

using ZaltaTia;

namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public enum GameScreen {
		TitleMenu,
		InGame,
		InIntro,
		None = -1,
    }
}
