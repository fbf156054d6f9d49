using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using Swing.Geometry;

public class Ribbon : Swing.Geometry.Ribbon
{

}
