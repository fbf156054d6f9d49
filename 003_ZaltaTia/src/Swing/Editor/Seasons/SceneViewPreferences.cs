using UnityEngine;

namespace Swing.Editor.Seasons
{
	//================================================================================
	//
	public abstract class SceneViewPreferences : ZaltaTia.BaseMonoBehaviour {

	}
}
