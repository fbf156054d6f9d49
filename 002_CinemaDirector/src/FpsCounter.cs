using UnityEngine;
using UnityEngine.UI;


using ZaltaTia;

/// <summary>
/// Adds nothing of its own; all behaviour comes from ZaltaTia.FpsCounter.
/// </summary>
public class FpsCounter : ZaltaTia.FpsCounter
{

}
