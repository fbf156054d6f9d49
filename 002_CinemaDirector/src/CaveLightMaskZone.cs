using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using ZaltaTia.Seasons.Gameplay;

public class CaveLightMaskZone : ZaltaTia.Seasons.Gameplay.CaveLightMaskZone
{

}
