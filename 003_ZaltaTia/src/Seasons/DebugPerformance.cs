/*
 * Declares an abstract behaviour with no members of its own that also implements IEditorOnly.
 */
using ZaltaTia;
using Swing.Editor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ZaltaTia.Seasons {
	public abstract class DebugPerformance : BaseMonoBehaviour, IEditorOnly {}
}
