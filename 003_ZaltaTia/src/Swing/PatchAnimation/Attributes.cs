using UnityEngine;

namespace Swing.PatchAnimation
{
    /// <summary>
    /// Specified RigBone must reference one in its Rig.<br/>
    /// Green: Reference.<br/>
    /// Yellow: Root in hierarchy.<br/>
    /// Red: Not Reference.
    /// </summary>
    public class RigBoneReferenceAttribute : PropertyAttribute { }

    /// <summary>
    /// Float array must correspond to <see cref="Rig"/>RigPart's.<br/>
    /// Blue: Rig Transform.<br/>
    /// White: Non Rig Transform.
    /// </summary>
    public class RigPartAttribute : PropertyAttribute { }

    /// <summary>
    /// Float array must correspond to <see cref="Rig"/>'s sprites.<br/>
    /// Blue: Rig Sprite.<br/>
    /// White: Non Rig Sprite.
    /// </summary>
    public class RigPartSpriteAttribute : PropertyAttribute { }
    /// <summary>
    /// Float array must correspond to <see cref="Rig"/>'s layers.
    /// </summary>
    public class RigSpriteLayerAttribute : PropertyAttribute { }
}
