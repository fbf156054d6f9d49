using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using ZaltaTia.Seasons;

public class Waterfall : ZaltaTia.Seasons.Waterfall
{

}
