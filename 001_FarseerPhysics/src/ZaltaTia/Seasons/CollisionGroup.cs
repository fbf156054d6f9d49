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
		/// <summary>
		/// No category and no mask: a cast with it falls back to hitting everything.
		/// </summary>
		NoCollision = 5,

		All = Default,
		/// <summary>
		/// Stims and the sensors that react to a body: like Stim, they reach phantoms only.
		/// </summary>
		Body = Stim,
		BODY = Body,
		Player = Trigger,
		Group2 = Trigger,
		Activator = Trigger,
		PolylineCollision = Camera,
	}
}
