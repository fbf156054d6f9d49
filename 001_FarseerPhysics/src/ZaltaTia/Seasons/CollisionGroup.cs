namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Collision groups used to sort fixtures.
	/// </summary>
	public enum CollisionGroup : int
	{
		/// <summary>
		/// The values are explicit, so reordering the members keeps each group's number.
		/// </summary>
		Default = 0,
		Trigger = 1,
		Stim = 2,
		Phantom = 3,
		Camera = 4,
	}
}
