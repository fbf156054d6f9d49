using ZaltaTia;
using Swing.Editor;
using Swing.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ZaltaTia.Seasons {
	public abstract class DebugPerformance : BaseMonoBehaviour, IEditorOnly {}
}
