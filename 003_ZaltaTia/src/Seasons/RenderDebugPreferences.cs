/*
 * Abstract, empty asset base type for render debug preferences.
 */
using UnityEngine;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class RenderDebugPreferences : BaseScriptableObject {
		
	}
}
