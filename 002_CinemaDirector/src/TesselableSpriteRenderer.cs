using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;

public class TesselableSpriteRenderer : ZaltaTia.TesselableSpriteRenderer
{

}
