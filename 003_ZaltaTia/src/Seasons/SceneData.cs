/*
 * Assigns stable integer ids to the archive clients found under a scene's root objects when the
 * scene is built, and at runtime hands itself to SubScene so a pending additive load can complete.
 * The build callback runs saveClients. It gathers clients from roots, puts LittleFlowerGroup
 * instances into flowers and every other client into clients, and merges each group with the refs
 * stored by earlier builds through syncClientList.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Swing;
using Editor = Swing.Editor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace ZaltaTia.Seasons {
	public abstract class SceneData : BaseMonoBehaviour, Editor.IBuildSceneCallback {
		/// <summary>
		/// SubScene.onSceneLoaded compares this guid with the guid of each pending sub-scene, so it
		/// must equal the guid stored on the SubScene that loads this scene.
		/// </summary>
		[SerializeField]
		internal string _sceneAssetGuid = default;
		
		[FormerlySerializedAs("_topLevelGameObjs"), SerializeField]
		public GameObject[] roots = default;

		public ArchiveClientRef[] clients = default;
		public ArchiveClientRef[] flowers = default;
		
		void Editor.IBuildSceneCallback.onBuildScene() {
			saveClients();
		}

		private void saveClients() {
			List<IArchiveClient> _clientsInSubScene   = ListPool<IArchiveClient>.shared.acquire();
			List<IArchiveClient> _clientsInSubSceneA  = ListPool<IArchiveClient>.shared.acquire();
			List<IArchiveClient> _clientsInSubSceneBF = ListPool<IArchiveClient>.shared.acquire();

			// gather all current archive clients in the top-level gameObjs
			_clientsInSubScene.Clear();
			_clientsInSubSceneA.Clear();
			_clientsInSubSceneBF.Clear();
			SceneUtility.getComponents(roots, _clientsInSubScene);
			foreach(var _client in _clientsInSubScene) {
				List<IArchiveClient> _clientsInScene = _client is LittleFlowerGroup ? _clientsInSubSceneBF : _clientsInSubSceneA; 
				Behaviour _b = (Behaviour)_client;
				// Destroyed behaviours fail Unity's boolean check and are left out of both lists.
				if(_b) {
					_clientsInScene.Add(_client);
				}
			}

			syncClientList(_clientsInSubSceneA, ref clients);
			syncClientList(_clientsInSubSceneBF, ref flowers);
			
			ListPool<IArchiveClient>.shared.release(_clientsInSubScene);
			ListPool<IArchiveClient>.shared.release(_clientsInSubSceneA);
			ListPool<IArchiveClient>.shared.release(_clientsInSubSceneBF);
			
			flowers.isNullOrEmpty();
		}

		/// <summary>
		/// Ids are never handed out twice: surviving refs keep their id, refs to vanished clients
		/// are dropped, and new clients get ids above the highest id ever stored. Example: stored
		/// ids 0, 1 and 2 with client 2 gone keeps 0 and 1, adds a placeholder (2, null) and gives
		/// a new client id 3. With no stored refs, new ids start at 0.
		/// </summary>
		private static void syncClientList(List<IArchiveClient> _clientsInSubScene, ref ArchiveClientRef[] _knownClientRefs) {
			List<ArchiveClientRef> _newClients = ListPool<ArchiveClientRef>.shared.acquire();
			int _availableId = -1;
			int _keptMaxId = -1;
			// remove the clients we know that still exist to avoid adding them a second time when saving
			if(!_knownClientRefs.isNullOrEmpty()) {
				foreach(var _client in _knownClientRefs) {
					_availableId = Mathf.Max(_client.id, _availableId);
					if(_client.client && _client.client is IArchiveClient) {
						_newClients.Add(_client);
						_keptMaxId = Mathf.Max(_client.id, _keptMaxId);
						// Removing the matched client leaves only unseen clients for the
						// id-assigning loop below.
						_clientsInSubScene.Remove((IArchiveClient)_client.client);
					}
				}
				// keep an empty entry holding the highest id so that a later build does not hand it out again
				if(_keptMaxId < _availableId) {
					_newClients.Add(new ArchiveClientRef(_availableId, null));
				}
			}
			// all other clients are new ones, give them an id
			foreach(var _client in _clientsInSubScene) {
				_newClients.Add(new ArchiveClientRef(++_availableId, (Object)_client));
			}
			
			// Resulting order is kept refs in their old order, then the optional placeholder, then
			// new clients.
			_knownClientRefs = _newClients.ToArray();
			ListPool<ArchiveClientRef>.shared.release(_newClients);
		}

		[Serializable]
		public struct ArchiveClientRef {
			public int id;
			public Object client;
			public ArchiveClientRef(int _id, Object _client) {
				id = _id;
				client = _client;
			}
		}

		/// <summary>
		/// Reads Length on both arrays, so both must be assigned, as saveClients always does.
		/// </summary>
		public bool hasClients => clients.Length > 0 || flowers.Length > 0;

		/// <summary>
		/// Completes the pending SubScene load whose guid matches this component's guid.
		/// </summary>
		protected override void Awake() {
			SubScene.onSceneLoaded(this);
		}
	}
}
