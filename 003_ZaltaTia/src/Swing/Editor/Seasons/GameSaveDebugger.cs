/*
 * Empty abstract scriptable object base in the editor namespace; it declares no members.
 */
using UnityEngine;
using Swing.Animation;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;

namespace Swing.Editor.Seasons
{
	public abstract class GameSaveDebugger : BaseScriptableObject
	{
	}
}
