/*
 * Holds one FogParameters per season. The indexer maps a Season to its field, target resolves the
 * current season through Manager.seasons, and validate forwards to all four entries.
 */
using UnityEngine;
using Swing;
using System;

namespace  ZaltaTia.Seasons
{

	/// <summary>
	/// Project/Classes/Projectors/Fog/SeasonFogParameters.cs
	/// </summary>
	[Serializable]
	public class SeasonFogParameters 
	{
		public FogParameters spring;
		public FogParameters summer;
		public FogParameters autumn;
		public FogParameters winter;

		/// <summary>
		/// not meant to be use in game only use in editor, manager should not be dependent on fog
		/// </summary>

		public FogParameters this[Season _season]
		{
			get {
				// Any value other than the four seasons throws ArgumentOutOfRangeException, in
				// both the getter and the setter.
				switch (_season)
				{
					case Season.Spring   : 	return spring;
					case Season.Summer   : 	return summer;
					case Season.Autumn   : 	return autumn;
					case Season.Winter   : 	return winter;
					default : throw new ArgumentOutOfRangeException("_season");
				}
			}
			set{
				switch (_season)
				{
					case Season.Spring   : 	spring 	= value; break;
					case Season.Summer   : 	summer 	= value; break;
					case Season.Autumn   : 	autumn  = value; break;
					case Season.Winter   : 	winter 	= value; break;
					default : throw new ArgumentOutOfRangeException("_season");
				}
			}
		}

		/// <summary>
		/// Manager.seasons is read on every access, so the result follows season changes without
		/// being cached.
		/// </summary>
		public FogParameters target {get {return this[Manager.seasons.season];}}

		internal void validate()
		{
			// Every field must be non-null here; a null season entry throws
			// NullReferenceException.
			autumn.validate();
			spring.validate();
			summer.validate();
			winter.validate();
		}
	}
	
}
