/*
 * Splits the pages found among a region's children into the global page, the transition page and
 * the remaining level pages (ldPages). StreamingWorld.init calls init on each region, which
 * numbers the level pages within the region, branch and world and builds the preload list. The
 * load, unload and lookup methods read the arrays filled there, so init must run before them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Swing;

namespace ZaltaTia.Seasons {
	public abstract class StreamingRegion : BaseMonoBehaviour {
		[FormerlySerializedAs("region")]
		public StreamingBranch branch;
		[FormerlySerializedAs("area")]
		public RegionId id;
		
		public StreamingPage globalPage;
		
		[Tooltip("Transition between this region and the previous one.")]
		public StreamingPage transitionPage;

		[Tooltip("Set a custom start page, or leave empty to use the first one found (alphabetical order)")]
		public StreamingPage customStartPage;
				
		[Tooltip("When loading the whole region, load all pages except these ones")]
		public StreamingPage[] pagesToExcludeFromPreload;

		[System.NonSerialized]
		public StreamingPage[] allPages;
		[System.NonSerialized]
		public StreamingPage[] ldPages; // all pages except global and transition
		[System.NonSerialized]
		public StreamingPage[] pagesToPreload;

		public Vector2 startPosition() {
			// With no custom start page, the first level page after the name sort is used, so
			// ldPages needs at least one page here.
			StreamingPage _startPage = customStartPage ? customStartPage : ldPages[0];

			Vector3 _position = Vector3.zero;
			if(_startPage.spawnPoint) {
				_position = _startPage.spawnPoint.position;
			} else {
				// Without a spawn point, falls back to the nearest checkpoint of this region; if
				// none is found the position stays at the origin. The Vector3 is returned as a
				// Vector2, dropping z.
				Checkpoint _checkpoint = CheckpointManager.getNearestCheckpoint(_startPage.transform.position, id);
				if(_checkpoint) {
					_position = _checkpoint.position;
				} else {
					Debug.LogError("teleporting to nowhere!");
				}
			}
			return _position;
		}

		/// <summary>
		/// The counters are passed by ref so numbering continues from region to region. Example: if
		/// the first region of a branch has 3 level pages numbered from 0, the next region's pages
		/// start at indexInBranch 3.
		/// </summary>
		public void init(StreamingWorld _world, ref int _pageIndexInBranch, ref int _pageIndexInWorld) {
			allPages = GetComponentsInChildren<StreamingPage>();
			allPages.sortByName();
			
			ldPages = allPages.clone();
			if(globalPage) { 
				// The global and transition pages stay out of the level list and its numbering,
				// but still point back to this region.
				ArrayExtensions.remove(ref ldPages, globalPage);
				globalPage.region = this;
			}
			if(transitionPage) {
				ArrayExtensions.remove(ref ldPages, transitionPage);
				transitionPage.region = this;
			}

			for(int _i = 0; _i < ldPages.Length; _i++) {
				StreamingPage _page = ldPages[_i];
				_page.region = this;
				_page.indexInRegion = _i;
				_page.indexInBranch = _pageIndexInBranch++;
				_page.indexInWorld = _pageIndexInWorld++;
			}
			
			// Preloading starts from all pages, global and transition included, minus the excluded
			// ones.
			List<StreamingPage> _pagesToPreload = allPages.Except(pagesToExcludeFromPreload).ToList();
			// A1 through D2 add the transition page of the region whose enum value is one higher,
			// if allRegions is long enough and that page is set. E1 adds the transition pages of
			// A1, B1, C1 and D1. E2 and E3 add nothing.
			switch(id) {
			case RegionId.A1:
			case RegionId.A2:
			case RegionId.B1:
			case RegionId.B2:
			case RegionId.C1:
			case RegionId.C2:
			case RegionId.D1:
			case RegionId.D2:
				// other levels: add transition to the actual __next__ level, if any
				if(_world.allRegions.Length > (int)id + 1) {
					StreamingRegion _next = _world[(RegionId)((int)id + 1)];
					if(_next.transitionPage) {
						_pagesToPreload.Add(_next.transitionPage);
					}
				}
				break;
			case RegionId.E1:
				// add transitions from the other levels to this one
				_pagesToPreload.Add(_world[RegionId.A1].transitionPage);
				_pagesToPreload.Add(_world[RegionId.B1].transitionPage);
				_pagesToPreload.Add(_world[RegionId.C1].transitionPage);
				_pagesToPreload.Add(_world[RegionId.D1].transitionPage);
				break;
			case RegionId.E2:
				break;
			case RegionId.E3:
				break;
			}
			pagesToPreload = _pagesToPreload.ToArray();
		}

		public void unload() {
			for(int _i = 0; _i < allPages.Length; _i++) {
				StreamingPage _page = allPages[_i];
				_page.ensureUnloaded();
			}
		}

		public void loadGlobalPageIfNeeded(bool _async) {
			if(globalPage && globalPage.needsLoad) {
				globalPage.load(_async);
			}
		}
		public void unloadGlobalPageIfNotNeeded() {
			// The global page is unloaded only once no level page is loaded.
			if(globalPage && globalPage.isLoaded && !anyLdPageLoaded()) {
				globalPage.unload();
			}
		}

		private bool anyLdPageLoaded() {
			foreach(StreamingPage _page in ldPages) {
				if(_page.isLoaded) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Checks level pages first, then the global page after testing that its ldScene is set;
		/// the transition page is never matched here.
		/// </summary>
		public StreamingPage findLdPage(Scene _ldScene) {
			foreach(StreamingPage _page in ldPages) {
				if(_page.ldScene.match(_ldScene)) { return _page; }
			}
			if(globalPage && globalPage.ldScene && globalPage.ldScene.match(_ldScene)) {
				return globalPage;
			}
			return null;
		}

		public StreamingPage findPage(Scene _scene, out SubSceneType _type, bool _ldPagesOnly = false, SubSceneTypeMask _mask = SubSceneTypeMask.All) {
			StreamingPage[] _pages = _ldPagesOnly ? ldPages : allPages;
			foreach(StreamingPage _page in _pages) {
				if(_page.contains(_scene, out _type, _mask)) { return _page; }
			}
			// -1 in the out parameter marks that no page matched.
			_type = (SubSceneType)(-1);
			return null;
		}
	}
}
