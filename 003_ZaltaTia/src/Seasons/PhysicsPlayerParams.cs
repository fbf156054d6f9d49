using Swing;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Snapshot of the player's jump and air parameters, for trajectory predictions.
    /// </summary>
    public struct PhysicsPlayerParams
    {
        public float gravityMultiplier;
        public float pressJumpAcceleration;
        public float pressJumpMaxDuration;
        public float airAcceleration;
        public float airControlDelay;
        public float jumpSpeed;
        public FloatRange runSpeed;
    }
}
