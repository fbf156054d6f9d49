using InControl;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// While photo mode is active, the player reads its input from playerInputDevice.
    /// </summary>
    public static class PhotoMode
    {
        public static bool isActive { get; set; }
        public static InputDevice playerInputDevice { get; set; }
    }
}
