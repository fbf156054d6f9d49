using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using Tellelia.Geometry;

public class CarpetWaterSurface : Tellelia.Geometry.CarpetWaterSurface
{

}
