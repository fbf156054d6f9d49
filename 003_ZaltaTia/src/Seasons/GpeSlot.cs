using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// An empty hole in the world that waits for something to be plugged in
	/// </summary>
	public abstract class GpeSlot : BaseMonoBehaviour
	{
		public enum Category
		{
			None,
			CaveLocust,
			ForestJellyFish,
			FoliageLocust
		}

		public Category category;

		/// <summary>
		/// Slots are listed only while enabled, so a disabled slot is never handed out.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			GpeSlotManager.register( this );
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			GpeSlotManager.unregister( this );
		}

		public BaseMonoBehaviour gpe { get; private set; }
		public bool full { get; private set; }

		/// <summary>
		/// attach replaces any gpe already held. detach clears the slot whatever gpe is passed.
		/// </summary>
		public void attach( BaseMonoBehaviour _gpe )
		{
			gpe = _gpe;
			full = true;
		}

		public void detach( BaseMonoBehaviour _gpe )
		{
			gpe = null;
			full = false;
		}
	}
}
