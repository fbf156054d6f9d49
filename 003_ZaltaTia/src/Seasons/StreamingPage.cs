/*
 * Represents one streamable page made of three additive sub-scenes: LD, LA and SD. The LD scene
 * alone decides whether the page counts as loaded or as needing a load. Full loads and unloads
 * cover all three sub-scenes, while partial ones touch only LA and SD, and the trigger handlers
 * choose between them from the streaming data's unload behaviour. Each sub-scene's state is loaded
 * from the current save's world archive when the sub-scene loads, and is saved to it before the
 * sub-scene unloads. Regular pages also ask their region to load or release its global page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneUtility = Swing.SceneUtility;
namespace ZaltaTia.Seasons {
	public abstract class StreamingPage : BaseMonoBehaviour {
		[NonSerialized] public int indexInRegion = -1; // auto-filled when region is init()ed
		[NonSerialized] public int indexInBranch = -1; // auto-filled when region is init()ed
		[NonSerialized] public int indexInWorld = -1; // auto-filled when region is init()ed
		public Type type;
		public SubScene ldScene;
		public SubScene laScene;
		public SubScene sdScene;
		public Transform spawnPoint;
		private const bool loadLaScene = true;
		private const bool loadSdScene = true;

		[NonSerialized]
		public StreamingRegion region;

		public bool isGlobal => type == Type.Global;
		public bool isRegular => type == Type.Regular;
		public bool isTransition => type == Type.Transition;

		/// <summary>
		/// Indexer over the three sub-scenes; a value outside LD, LA and SD throws.
		/// </summary>
		public SubScene this[SubSceneType _subSceneType] {
			get {
				switch(_subSceneType) {
				case SubSceneType.LD:
					return ldScene;
				case SubSceneType.LA:
					return laScene;
				case SubSceneType.SD:
					return sdScene;
				default:
					throw new ArgumentOutOfRangeException(nameof(_subSceneType));
				}
			}
		}

		/// <summary>
		/// Reverse of the indexer, found by comparing against each field; a sub-scene not held by
		/// this page throws.
		/// </summary>
		private SubSceneType getType(SubScene _subScene) {
			if(_subScene == ldScene) { return SubSceneType.LD; }
			if(_subScene == laScene) { return SubSceneType.LA; }
			if(_subScene == sdScene) { return SubSceneType.SD; }
			throw new Exception("this subscene does not belong to me");
		}

		/// <summary>
		/// Yields the sub-scenes in LD, LA, SD order, only those whose bit is set in the mask.
		/// </summary>
		public IEnumerable<SubScene> getSubScenes(SubSceneTypeMask _mask = SubSceneTypeMask.All) {
			if((_mask & SubSceneTypeMask.LD) == SubSceneTypeMask.LD) { yield return ldScene; }
			if((_mask & SubSceneTypeMask.LA) == SubSceneTypeMask.LA) { yield return laScene; }
			if((_mask & SubSceneTypeMask.SD) == SubSceneTypeMask.SD) { yield return sdScene; }
		}

		/// <summary>
		/// Checks LD, then LA, then SD, within the mask; when nothing matches, the out type is -1
		/// cast to SubSceneType.
		/// </summary>
		public bool contains(Scene _scene, out SubSceneType _type, SubSceneTypeMask _mask = SubSceneTypeMask.All) {
			if((_mask & SubSceneTypeMask.LD) == SubSceneTypeMask.LD && ldScene.match(_scene)) { _type = SubSceneType.LD; return true; }
			if((_mask & SubSceneTypeMask.LA) == SubSceneTypeMask.LA && laScene.match(_scene)) { _type = SubSceneType.LA; return true; }
			if((_mask & SubSceneTypeMask.SD) == SubSceneTypeMask.SD && sdScene.match(_scene)) { _type = SubSceneType.SD; return true; }
			_type = (SubSceneType)(-1);
			return false;
		}

		public bool needsLoad => !ldScene.isLoaded && !ldScene.isLoading;
		public bool isLoaded => ldScene.isLoaded;
		public bool anyLoading => ldScene.isLoading || laScene.isLoading || sdScene.isLoading;
		public bool allLoaded => ldScene.isLoaded && laScene.isLoaded && sdScene.isLoaded;
		/// <summary>
		/// Mean of the three sub-scene progress values; for example, 1, 0.5 and 0 give 1.5 / 3 =
		/// 0.5.
		/// </summary>
		public float progress {
			get {
				int _subSceneCount = 1;
				float _progress = ldScene.progress;
				_subSceneCount++;
				_progress += laScene.progress;
				_subSceneCount++;
				_progress += sdScene.progress;
				return _progress / _subSceneCount;
			}
		}

		public enum Type {
			Regular,
			Global,
			Transition,
		}

		public enum UnloadBehaviour {
			All,
			[Label("LA/SD")] LaSd,
			Nothing,
		}

		public void ensureLoaded(bool _async = true) {
			if(needsLoad) {
				load(_async);
			}
		}

		public void ensureUnloaded() {
			if(isLoaded) {
				unload();
			}
		}

		public void load(bool _async = true) {
			loadInternal(true, _async);
		}

		/// <summary>
		/// A full load requests all three sub-scenes. A partial load (_full false) requests only
		/// the LA and SD scenes not yet loaded and leaves LD as it is. A regular page first asks
		/// its region to load the global page.
		/// </summary>
		private void loadInternal(bool _full, bool _async = true) {
			if(isRegular) {
				region.loadGlobalPageIfNeeded(_async);
			}
			if(_full) {
				ldScene.loadAdditive(_async, onSubSceneLoaded);
			}
			if(_full || !laScene.isLoaded) {
				laScene.loadAdditive(_async, onSubSceneLoaded);
			}
			if(_full || !sdScene.isLoaded) {
				sdScene.loadAdditive(_async, onSubSceneLoaded);
			}
		}

		private void onSubSceneLoaded(SubScene _subScene) {
			GameSave.current.worldArchive.loadSubscene(_subScene);
		}

		public void unload() {
			unloadInternal(true);
		}

		/// <summary>
		/// The LD scene is archived even in a partial unload that leaves it loaded. LA and SD are
		/// archived and unloaded only when loaded, and each archive write comes before its unload.
		/// </summary>
		private void unloadInternal(bool _full) {
			saveArchive(ldScene);
			if(_full) {
				ldScene.unload();
			}
			if(laScene.isLoaded) {
				saveArchive(laScene);
				laScene.unload();
			}
			if(sdScene.isLoaded) {
				saveArchive(sdScene);
				sdScene.unload();
			}
			if(isRegular) {
				region.unloadGlobalPageIfNotNeeded();
			}
		}
		
		private void saveArchive(SubScene _subScene) {
			GameSave.current.worldArchive.saveSubscene(_subScene);
		}

		// BEHAVIOURS ---------------------------------------------------------------------------------------------------
		private static UnloadBehaviour triggerUnloadBehaviour => Manager.data.streaming.triggerUnloadBehaviour;
		/// <summary>
		/// An unloaded page gets a full load. A loaded page under the LA/SD behaviour reloads any
		/// LA or SD scene that a previous partial unload dropped; otherwise nothing happens.
		/// </summary>
		public void onTriggerLoad() {
			if(!isLoaded) {
				loadInternal(true);
				return;
			}
			if(triggerUnloadBehaviour == UnloadBehaviour.LaSd) {
				loadInternal(false);
			}
		}
		public void onTriggerUnload() {
			if(!isLoaded) { return; }
			// With the Nothing behaviour, a loaded page stays fully loaded.
			switch(triggerUnloadBehaviour) {
			case UnloadBehaviour.All:
				unloadInternal(true);
				break;
			case UnloadBehaviour.LaSd:
				unloadInternal(false);
				break;
			}
		}
	}
}
