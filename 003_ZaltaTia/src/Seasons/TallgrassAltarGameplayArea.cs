/*
 * Registers itself as Manager.gameplay.tallgrassAltar while enabled and holds the cinematic path
 * used as the special rune travel entrance.
 */
using System;
using Swing;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class TallgrassAltarGameplayArea : BaseMonoBehaviour
	{
		[Serializable]
		public struct SpecialRuneTravel
		{
			public CinematicPath entrancePath;
		}

		public SpecialRuneTravel specialRuneTravel;
		
		protected override void OnEnable()
		{
			base.OnEnable();
			Manager.gameplay.tallgrassAltar = this;
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			Manager.gameplay.tallgrassAltar = null;
		}
	}
}
