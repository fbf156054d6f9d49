/*
 * Holds one texture for each season and resolves one by Season through the indexer, or for the
 * current season through target. The constructor fills all four slots with the same texture, so
 * individual seasons can then be overridden.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public struct SeasonTextures
	{
		public Texture											spring;
		public Texture											summer;
		public Texture											autumn;
		public Texture											winter;

		/// <summary>
		/// For example, new SeasonTextures(t) returns t for every season until a slot is
		/// reassigned.
		/// </summary>
		public SeasonTextures(Texture _color)
		{
			spring = _color;
			summer = _color;
			autumn = _color;
			winter = _color;
		}

		/// <summary>
		/// Reads Manager.seasons.season on every access, so the result changes as soon as the
		/// season does.
		/// </summary>
		public Texture											target { get { return this[Manager.seasons.season]; } }
		public Texture this[Season _season]
		{
			get
			{
				switch(_season)
				{
					case Season.Spring:	return spring;
					case Season.Summer:	return summer;
					case Season.Autumn:	return autumn;
					case Season.Winter:	return winter;
					// Seasons outside the four handled cases throw instead of returning null.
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
	}
}
