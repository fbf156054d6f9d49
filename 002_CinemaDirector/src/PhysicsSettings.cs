using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using FarseerPhysics.Unity.Scriptables;

public class PhysicsSettings : FarseerPhysics.Unity.Scriptables.PhysicsSettings
{

}
