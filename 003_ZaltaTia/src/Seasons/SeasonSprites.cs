/*
 * Holds one sprite for each season and picks one by Season, either through the indexer or through
 * target, which reads the current season from Manager.seasons. getFirstValidSprite supplies a
 * fallback when some seasons are left empty.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public struct SeasonSprites
	{
		[SerializeField, Obsolete, HideInInspector] internal SpriteRenderer	spriteRenderer;	// convenient to test scripts easy deployment

		public Sprite											spring;
		public Sprite											summer;
		public Sprite											autumn;
		public Sprite											winter;
		/// <summary>
		/// This is evaluated on every access, so it follows season changes without any caching.
		/// </summary>
		public Sprite											target { get { return this[Manager.seasons.season]; } }
		public Sprite this[Season _season]
		{
			get
			{
				switch(_season)
				{
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					// Any value other than the four seasons throws, both here and in the setter.
					default:			throw new ArgumentOutOfRangeException("_season");
				}
			}
			set
			{
				switch(_season)
				{
					case Season.Spring:	spring = value; break;
					case Season.Summer:	summer = value; break;
					case Season.Autumn:	autumn = value; break;
					case Season.Winter:	winter = value; break;
					default:			throw new ArgumentOutOfRangeException("_season");
				}
			}
		}

		/// <summary>
		/// Walks the seasons in SeasonExt.values order and returns the first sprite that passes
		/// Unity's object truth test (assigned and not destroyed). Returns null when none pass.
		/// </summary>
		public Sprite getFirstValidSprite()
		{
			foreach(var s in SeasonExt.values)
			{
				var sprite = this[s];
				if(sprite) return sprite;
			}
			
			return null;
		}
	}
}
