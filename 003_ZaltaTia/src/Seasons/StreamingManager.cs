/*
 * Owns the current StreamingWorld and the boot, intro, world and player sub-scenes, and moves
 * streaming pages between regions. Each transition entry point builds a set of pages to unload and
 * a set to load, then hands both to one coroutine. That coroutine unloads first, yields a frame,
 * requests the loads and waits until every page reports loaded. getPages resolves a region's start
 * page for callers, and the extension class adds load, unload, readiness and progress helpers for
 * page and scene lists. initInternal publishes this instance as Manager.streaming and the
 * serialized world as Manager.world.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class StreamingManager : BaseManager
	{
		[SerializeField]
		private StreamingWorld world;

		[Header("Scenes")]
		public SubScene sceneBoot;
		public SubScene sceneIntro;
		public SubScene sceneWorld;
		public SubScene scenePlayer;

		#region BaseManager
		protected override void initInternal()
		{
			Manager.streaming = this;
			setWorld(world, true);
		}
		#endregion

		/// <summary>
		/// Returns early when the world is unchanged, unless forced. initInternal forces the call
		/// so the serialized world still gets init even though it already equals the field. A null
		/// world is stored without calling init.
		/// </summary>
		public void setWorld(StreamingWorld _world, bool _force = false)
		{
			if (!_force && world == _world)
				return;

			world = _world;
			Manager.world = _world;

			if (world)
				world.init();
		}

		public void ensureUnloaded(RegionId _regionId)
		{
			var pages = world[_regionId].allPages;
			pages.ensureUnloaded();
		}

		/// <summary>
		/// Every page of every region is queued for unloading; E1's preload pages are then removed
		/// from that set by the coroutine and loaded instead.
		/// </summary>
		public Coroutine transitionToHub()
		{
			var allPages = new List<StreamingPage>(100);
			foreach (var region in world.allRegions)
				allPages.AddRange(region.allPages);

			return StartCoroutine(transitionCoroutine(allPages.ToArray(), world[RegionId.E1].pagesToPreload));
		}

		/// <summary>
		/// For example, when keeping region B, only B's preload pages are removed from the unload
		/// set, so B's other pages are still unloaded. RegionId.None keeps nothing.
		/// </summary>
		public Coroutine transitionToRegionKeep(RegionId _region, RegionId _regionToKeep)
		{
			var allPages = new List<StreamingPage>(100);
			foreach (var region in world.allRegions)
				allPages.AddRange(region.allPages);

			var pagesToUnload = allPages.ToArray();
			if (_regionToKeep != RegionId.None)
				pagesToUnload = pagesToUnload.Except(world[_regionToKeep].pagesToPreload).ToArray();

			return StartCoroutine(transitionCoroutine(pagesToUnload, world[_region].pagesToPreload));
		}

		/// <summary>
		/// A null _from skips the unload step entirely and only loads the target's preload pages.
		/// </summary>
		public Coroutine transitionToRegion(RegionId? _from, RegionId _to)
		{
			return StartCoroutine(transitionCoroutine(
				_from.HasValue ? world[_from.Value].allPages : null,
				world[_to].pagesToPreload));
		}

		private IEnumerator transitionCoroutine(StreamingPage[] _pagesToUnload, StreamingPage[] _pagesToLoad)
		{
			if (_pagesToUnload != null)
			{
				// Except drops pages that are also about to be loaded, so they are not unloaded
				// and reloaded. It also removes duplicates from the unload set.
				_pagesToUnload = _pagesToUnload.Except(_pagesToLoad).ToArray();
				_pagesToUnload.ensureUnloaded();
				yield return null;
			}

			_pagesToLoad.ensureLoaded();

			while (!_pagesToLoad.allLoaded())
				yield return null;

			// One more frame passes after every page reports loaded before the coroutine
			// completes.
			yield return null;
		}

		internal enum GetPagesResult
		{
			OK,
			WorldNotFound,
			FakeWorld,
			RegionNotFound,
			RegionHasNoPages
		}

		/// <summary>
		/// Appends to the caller's list without clearing it. For example, with three ldPages an
		/// index of 5 clamps to 2, while -1 uses customStartPage if set and otherwise the first
		/// page. With _allPages, the preload pages are added and the start page is moved or
		/// inserted at the front.
		/// </summary>
		internal GetPagesResult getPages(List<StreamingPage> _pages, RegionId _regionId, int _pageIndex = -1, bool _allPages = false)
		{
			if (!world)
				return GetPagesResult.WorldNotFound;

			var region = world.findRegion(_regionId);
			if (!region)
				return GetPagesResult.RegionNotFound;

			if (region.ldPages.Length == 0)
				return GetPagesResult.RegionHasNoPages;

			StreamingPage startPage;
			if (_pageIndex != -1)
			{
				int clampedIndex = Mathf.Clamp(_pageIndex, 0, region.ldPages.Length - 1);
				startPage = region.ldPages[clampedIndex];
			}
			else
			{
				startPage = region.customStartPage != null ? region.customStartPage : region.ldPages[0];
			}

			if (_allPages)
			{
				_pages.AddRange(region.pagesToPreload);
				_pages.Remove(startPage);
				_pages.Insert(0, startPage);
			}
			else
			{
				_pages.Add(startPage);
			}

			return GetPagesResult.OK;
		}

		public void loadWorld(SubScene.OnContentLoaded _onWorldLoaded = null, bool _callbackIfAlreadyLoaded = false)
		{
			sceneWorld.ensureLoaded(_onWorldLoaded, _callbackIfAlreadyLoaded);
		}

		/// <summary>
		/// The player is made inactive before the branches and the world scene are unloaded, and
		/// setWorld(null) then clears Manager.world.
		/// </summary>
		public void unloadWorld()
		{
			if (!world)
				return;

			if (Manager.main.player)
				Manager.main.player.setInactive();

			world.unloadAllBranches();
			sceneWorld.unload();

			setWorld(null);
		}

		public void loadPlayer()
		{
			scenePlayer.ensureLoaded();
		}

		public void unloadPlayer()
		{
			if (scenePlayer.isLoaded)
				scenePlayer.unload();
		}

		public void loadBoot()
		{
			sceneBoot.ensureLoaded();
		}

		public void unloadBoot()
		{
			if (sceneBoot.isLoaded)
				sceneBoot.unload();
		}

		public void loadIntro()
		{
			sceneIntro.ensureLoaded();
		}

		public void unloadIntro()
		{
			if (sceneIntro.isLoaded)
				sceneIntro.unload();
		}

		public void monitorLoad(RegionId _regionId, List<StreamingPage> _pages, List<SubScene> _scenes, [NotNull] Action _onAllLoaded)
		{
			StartCoroutine(monitorLoadCoroutine(_regionId, _pages, _scenes, _onAllLoaded));
		}

		/// <summary>
		/// First loads the region's preload pages without unloading anything, then waits each frame
		/// for the given pages and scenes before calling the callback once.
		/// </summary>
		private static IEnumerator monitorLoadCoroutine(RegionId _regionId, List<StreamingPage> _pages, List<SubScene> _scenes, [NotNull] Action _onAllLoaded)
		{
			yield return Manager.streaming.transitionToRegion(null, _regionId);

			while (!_pages.allLoaded() || !_scenes.allLoaded())
				yield return Wait.forNextFrame;

			_onAllLoaded();
		}
	}

	public static class StreamingExtensions
	{
		public static bool allLoaded(this IList<StreamingPage> _pages)
		{
			for (int i = 0, e = _pages.Count; i<e; i++)
			{
				if (!_pages[i].allLoaded)
					return false;
			}
			return true;
		}

		public static bool allLoaded(this IList<SubScene> _scenes)
		{
			for (int i = 0, e = _scenes.Count; i<e; i++)
			{
				if (!_scenes[i].isLoaded)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Each page gets a load request straight away; the optional callback is driven by a
		/// coroutine on Manager.main and fires once all the listed pages are loaded.
		/// </summary>
		public static void ensureLoaded(this IList<StreamingPage> _pages, Action _onAllLoaded = null)
		{
			for (int i = 0, e = _pages.Count; i<e; i++)
				_pages[i].ensureLoaded(true);

			if (_onAllLoaded != null)
				Manager.main.StartCoroutine(monitorLoadCoroutine(_pages, _onAllLoaded));
		}

		public static void ensureUnloaded(this IList<StreamingPage> _pages)
		{
			for (int i = 0, e = _pages.Count; i<e; i++)
				_pages[i].ensureUnloaded();
		}

		private static IEnumerator monitorLoadCoroutine(IList<StreamingPage> _pages, [NotNull] Action _onAllLoaded)
		{
			while (!allLoaded(_pages))
				yield return Wait.forNextFrame;

			_onAllLoaded();
		}

		/// <summary>
		/// Returns the mean page progress: pages at 1 and 0.5 give 0.75. An empty list divides 0 by
		/// 0 and yields NaN.
		/// </summary>
		public static float progress(this IList<StreamingPage> _pages)
		{
			int count = _pages.Count;
			var sum = 0f;

			for (int i = 0; i<count; i++)
				sum += _pages[i].progress;

			return sum / count;
		}
	}
}
