using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using Swing.PatchAnimation;

public class PuppetPartRenderer : Swing.PatchAnimation.PuppetPartRenderer
{

}
