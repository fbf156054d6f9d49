/*
 * Loads and unloads one scene additively and tracks its state as NotLoaded, Loading or Loaded. The
 * scene is identified by asset guid and resolved through BuildSceneTable on the first load. With
 * needsSceneData, the load is only started here and the sub-scene waits in a static list; it
 * completes when the scene's SceneData calls onSceneLoaded from Awake with a matching guid.
 * Without it, a coroutine waits for the load and reads the scene's root objects itself. Both paths
 * end in setLoaded, which stores the results and fires the one-shot callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Swing;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace ZaltaTia.Seasons {
	public abstract class SubScene : BaseMonoBehaviour {
		// Serialized fields set at dev-time ------------------------------------------------------------------------- //
		[SerializeField]
		private string _sceneAssetGuid = default;
		[Tooltip("Require a SceneData in the content? If you need to be notified before the content Awakes.")]
		public bool needsSceneData = true;

		// Readonly properties --------------------------------------------------------------------------------------- //
		public string sceneAssetGuid => _sceneAssetGuid;
		public bool isLoaded => state == State.Loaded;
		public bool isLoading => state == State.Loading;
		public bool needsLoad => state == State.NotLoaded;
		public float progress {
			get {
				switch(state) {
				case State.NotLoaded:
					return 0;
				case State.Loading:
					// A synchronous load that waits for SceneData has no async operation, so
					// progress reports 1 while still Loading.
					return loadAsyncOperation == null ? 1 : loadAsyncOperation.progress;
				case State.Loaded:
				default:
					return 1;
				}
			}
		}
		public bool match(Scene _scene) {
			// Matches by build index only, and never before the first load has resolved the scene.
			return scene != null && _scene.buildIndex == scene.index;
		}

		// Fields filled in at run-time after loading --------------------------------------------------------------- //
		public SceneData sceneData { get; private set; }
		public GameObject[] roots { get; private set; }
		
		// Asynchronous loading requirements ------------------------------------------------------------------------ //
		// state must be reset to NotLoaded after any kind of unload
		private static readonly List<SubScene> loadingSubScenes = new List<SubScene>();
		public delegate void OnContentLoaded(SubScene _subScene);
		private enum State { NotLoaded, Loading, Loaded }
		private State state;
		private AsyncOperation loadAsyncOperation;
		private BuildScene scene;
		private OnContentLoaded loadCallback;

		
		// Interface -------------------------------------------------------------------------------------------------- //
		public bool ensureLoaded(OnContentLoaded _onContentLoaded = null, bool _callbackIfAlreadyLoaded = false) {
			// When already loading or loaded, the callback is not stored. It runs at once only if
			// _callbackIfAlreadyLoaded is set, even while the load is still in progress.
			if(!isLoaded && !isLoading) {
				return loadAdditive(true, _onContentLoaded);
			}
			if(_callbackIfAlreadyLoaded && _onContentLoaded != null) {
				_onContentLoaded(this);
			}
			return true;
		}

		public bool loadAdditive(bool _async, OnContentLoaded _onContentLoaded = null) {
			if(scene == null) {
				scene = (BuildScene)BuildSceneTable.instance.findFromAssetGUID(_sceneAssetGuid);
				if(scene == null) {
					Debug.LogError($"SubScene '{name}' set to load additively but no scene filename was found.  Double-check the SubScene settings.", this);
					return false;
				}
			}

			switch(state) {
			case State.Loading:
			case State.Loaded:
				return false;
			case State.NotLoaded:
				// A NotLoaded sub-scene still waiting in the pending list is refused, so it is
				// never queued twice.
				if(loadingSubScenes.Contains(this)) { return false; }
				break;
			}
			state = State.Loading;
			// A new load replaces any earlier callback rather than chaining it.
			loadCallback = _onContentLoaded;
			if(needsSceneData) {
				loadWithSceneData(_async);
			} else {
				StartCoroutine(loadCoroutine(_async));
			}
			return true;
		}
		private IEnumerator loadCoroutine(bool _async) {
			if(_async) {
				loadAsyncOperation = scene.loadAsync(true);
				yield return loadAsyncOperation;
			} else {
				scene.load(true);
				yield return Wait.forEndOfFrame;
			}
			// On this path sceneData stays null and the roots come from the scene handle.
			setLoaded(null, scene.handle.getRootGameObjectsInternal());
		}

		private void loadWithSceneData(bool _async) {
			loadingSubScenes.Add(this);
			if(_async) {
				loadAsyncOperation = scene.loadAsync(true);
			} else {
				scene.load(true);
			}
		}

		public static void onSceneLoaded(SceneData _data) {
			// Only the first pending sub-scene with the same guid is completed, and the loop
			// returns right after RemoveAt, so the cached count is never used on the shortened
			// list. A SceneData with no matching entry is ignored.
			for(int i = 0, _count = loadingSubScenes.Count; i < _count; i++) {
				SubScene _subScene = loadingSubScenes[i];
				if(_subScene._sceneAssetGuid == _data._sceneAssetGuid) {
					loadingSubScenes.RemoveAt(i);
					_subScene.setLoaded(_data, _data.roots);
					return;
				}
			}
		}

		private void setLoaded(SceneData _data, GameObject[] _roots) {
			state                = State.Loaded;
			loadAsyncOperation   = null;
			sceneData            = _data;
			roots                = _roots;
			if(loadCallback != null) {
				loadCallback(this);
				loadCallback = null;
			}
		}

		/// <summary>
		/// Does nothing unless Loaded, so a load in progress is not cancelled here. State is reset
		/// only when scene.unload reports success. Exceptions are caught and leave the state as
		/// Loaded.
		/// </summary>
		public void unload() {
			switch(state) {
			case State.NotLoaded:
			case State.Loading:
				return;
			case State.Loaded:
				break;
			}
			try {
				if(scene.unload()) {
					state = State.NotLoaded;
					loadAsyncOperation = null;
					sceneData = null;
					roots = null;
					loadCallback = null;
				}
			} catch(Exception) {
				// booh
			}
		}
	}
}
