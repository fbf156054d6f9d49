using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using ZaltaTia.UI;

public class ControlsDisplayField : ZaltaTia.UI.ControlsDisplayField
{

}
