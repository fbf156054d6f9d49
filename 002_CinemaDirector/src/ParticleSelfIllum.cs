using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using ZaltaTia.MaterialModifier;

public class ParticleSelfIllum : ZaltaTia.MaterialModifier.ParticleSelfIllum
{

}
