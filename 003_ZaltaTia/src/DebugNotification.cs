/*
 * Declares an empty abstract component that is marked with the IEditorOnly interface.
 */
using UnityEngine;
using Swing.Editor;

namespace ZaltaTia
{
	public abstract class DebugNotification : BaseMonoBehaviour, IEditorOnly
	{

	}
}
