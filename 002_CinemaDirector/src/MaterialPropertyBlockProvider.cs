using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using ZaltaTia.MaterialModifier;

public class MaterialPropertyBlockProvider : ZaltaTia.MaterialModifier.MaterialPropertyBlockProvider
{

}
