/*
 * Defines the event that carries a disable flag and an ability mask, plus extension methods that
 * test, clear or set a single ability's bit in that mask and return the resulting mask value.
 */
using UnityEngine;
using Swing;
using ZaltaTia;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	public class SeasonSpiritTutorialChangeAbilityEvent : EventData
	{
		public bool disable;
		public SeasonSpiritTutorialChangeAbilityMask mask;
	}

	public static class SeasonSpiritTutorialChangeAbilityMaskExtension
	{
		public static bool hasFlag(
			this SeasonSpiritTutorialChangeAbilityMask _this,
			SeasonSpiritTutorialChangeAbility _flag)
		{
			// Each ability value is used as a bit index, so ability 3 corresponds to bit value 1
			// << 3 = 8 in the mask's integer.
			return BitMaskUtility.hasFlag((int)_this, 1 << (int)_flag);
		}
		
		public static SeasonSpiritTutorialChangeAbilityMask removeFlag(
			this SeasonSpiritTutorialChangeAbilityMask _this,
			SeasonSpiritTutorialChangeAbility _flag)
		{
			return (SeasonSpiritTutorialChangeAbilityMask)BitMaskUtility.unsetFlag((int)_this, 1 << (int)_flag);
		}
		
		public static SeasonSpiritTutorialChangeAbilityMask addFlag(
			this SeasonSpiritTutorialChangeAbilityMask _this,
			SeasonSpiritTutorialChangeAbility _flag)
		{
			return (SeasonSpiritTutorialChangeAbilityMask)BitMaskUtility.setFlag((int)_this, 1 << (int)_flag);
		}

	}
}
