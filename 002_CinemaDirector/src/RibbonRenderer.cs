using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using Swing.Geometry;

public class RibbonRenderer : Swing.Geometry.RibbonRenderer
{

}
