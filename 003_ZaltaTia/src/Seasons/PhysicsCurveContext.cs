namespace ZaltaTia.Seasons
{
    /// <summary>
    /// How a jump or bounce trajectory is computed: by the player's own air control, as a ballistic
    /// curve integrated each step, analytically from the entry state, or chosen automatically.
    /// </summary>
    public enum PhysicsCurveContext
    {
        PlayerCurve,
        BallisticCurve,
        BallisticParametricCurve,
        AutoSwap
    }
}
