namespace ZaltaTia
{
	/// <summary>
	/// Which way the player faces once a move to target ends.
	/// </summary>
	public enum MoveToTargetFacing
	{
		KeepLast,
		FaceLeft,
		FaceRight,
	}
}
