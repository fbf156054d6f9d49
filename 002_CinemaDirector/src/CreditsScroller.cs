using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif


using ZaltaTia;
using CinemaDirector.Swing;

public class CreditsScroller : CinemaDirector.Swing.CreditsScroller
{

}
