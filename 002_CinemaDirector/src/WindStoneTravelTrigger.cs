using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
#endif


using ZaltaTia;
using ZaltaTia.Seasons;

public class WindStoneTravelTrigger : ZaltaTia.Seasons.WindStoneTravelTrigger
{

}
