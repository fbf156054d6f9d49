using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using ZaltaTia.Seasons;

public class BoxCameraSubject : ZaltaTia.Seasons.BoxCameraSubject
{

}
