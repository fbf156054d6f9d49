using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using ZaltaTia.Seasons.Gameplay;

public class TallgrassIsland : ZaltaTia.Seasons.Gameplay.TallgrassIsland
{

}
