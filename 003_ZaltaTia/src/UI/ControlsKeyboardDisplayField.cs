namespace ZaltaTia.UI
{
    /// <summary>
    /// The keyboard layout of the controls display; only its prefab differs.
    /// </summary>
    public abstract class ControlsKeyboardDisplayField : ControlsDisplayField
    {
    }
}
