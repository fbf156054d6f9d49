/*
 * Groups streaming pages so they can be queried, loaded or unloaded together, and maps three page
 * dependency ids to the regions holding them.
 */
using System;
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	[Serializable]
	public class StreamingDependency
	{
		public StreamingPage[] pages;

		/// <summary>
		/// True if any page needs loading; false for an empty array.
		/// </summary>
		public bool needsLoad
		{
			get
			{
				foreach (var page in this.pages)
				{
					if (page.needsLoad)
						return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// True only when every page is loaded, so an empty array counts as loaded.
		/// </summary>
		public bool isLoaded
		{
			get
			{
				foreach (var page in this.pages)
				{
					if (!page.isLoaded)
						return false;
				}
				return true;
			}
		}
		
		public void load()
		{
			foreach (var page in this.pages)
			{
				if (page.needsLoad)
					page.load();
			}
		}
		
		public void unload()
		{
			foreach (var page in this.pages)
			{
				if (page.isLoaded)
					page.unload();
			}
		}
	}

	public static class GameplayPageDependencyIdExtensions
	{
		/// <summary>
		/// Returns RegionId.None for every id other than the three listed.
		/// </summary>
		public static RegionId regionId(this GameplayPageDependencyId _this)
		{
			switch (_this)
			{
			case GameplayPageDependencyId.FoliageTop:
				return RegionId.D2;
			case GameplayPageDependencyId.TallgrassBackground:
				return RegionId.A3;
			case GameplayPageDependencyId.TallgrassForeground:
				return RegionId.A1;
			default:
				return RegionId.None;
			}
		}
	}
}
