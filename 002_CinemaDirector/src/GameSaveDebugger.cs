using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using Swing.Editor.Seasons;

public class GameSaveDebugger : Swing.Editor.Seasons.GameSaveDebugger
{

}
