/*
 * Stores one BlendMode per season and reads or writes it by Season. The constructor gives all four
 * seasons the same mode, and target returns the entry for Manager.seasons.season. Both indexer
 * accessors throw ArgumentOutOfRangeException for any value other than the four named seasons.
 */
using System;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public struct SeasonBlendMode
	{
		public BlendMode spring;
		public BlendMode summer;
		public BlendMode autumn;
		public BlendMode winter;

		public SeasonBlendMode(BlendMode _mode)
		{
			spring = _mode;
			summer = _mode;
			autumn = _mode;
			winter = _mode;
		}

		public BlendMode this[Season _season]
		{
			get
			{
				switch (_season)
				{
					case Season.Spring: return spring;
					case Season.Summer: return summer;
					case Season.Autumn: return autumn;
					case Season.Winter: return winter;
					default: throw new ArgumentOutOfRangeException("_season");
				}
			}

			set
			{
				switch (_season)
				{
					case Season.Spring: spring = value; break;
					case Season.Summer: summer = value; break;
					case Season.Autumn: autumn = value; break;
					case Season.Winter: winter = value; break;
					default: throw new ArgumentOutOfRangeException("_season");
				}
			}
		}

		public BlendMode target
		{
			get
			{
				return this[Manager.seasons.season];
			}
		}
	}
}
