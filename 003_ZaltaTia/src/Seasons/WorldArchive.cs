/*
 * Moves archive state between the clients of sub-scenes and per-scene containers held in memory.
 * Loading hands each valid client both containers and the current season transition count, and
 * saving asks each client to write back. Only the persistent containers pass through toJson and
 * fromJson, and fromJson ends by recounting unlocked flowers.
 */
using System.Collections.Generic;
using Boomlagoon.Json;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Archives of every sub-scene visited, keyed by the scene asset guid. Clients and flowers keep
	/// separate containers since SceneData numbers them separately. Session containers are never
	/// written to JSON, so they last only as long as this object.
	/// </summary>
	public class WorldArchive
	{
		/// <summary>
		/// persistent is not readonly because fromJson replaces it with loaded data, while session
		/// stays the same object for this archive's life.
		/// </summary>
		private class Part
		{
			public ArchiveContainer persistent = new ArchiveContainer();
			public readonly ArchiveContainer session = new ArchiveContainer();
		}

		private class SceneArchive
		{
			public readonly Part clients = new Part();
			public readonly Part flowers = new Part();
		}

		private readonly Dictionary<string, SceneArchive> scenes = new Dictionary<string, SceneArchive>();

		/// <summary>
		/// Flower groups whose persistent flag is set, over all scenes. Refreshed by
		/// updateUnlockedFlowerCount and on reading from JSON.
		/// </summary>
		public int unlockedFlowerCount { get; private set; }

		public void loadSubscene(SubScene _subScene)
		{
			SceneData data = _subScene.sceneData;
			// A sub-scene without SceneData has nothing to archive, and no scene entry is created
			// for it.
			if (!data)
			{
				return;
			}
			SceneArchive scene = getScene(_subScene.sceneAssetGuid);
			int seasonChangeCount = Manager.seasons.transitionCount;
			read(data.clients, scene.clients, seasonChangeCount);
			read(data.flowers, scene.flowers, seasonChangeCount);
		}

		public void saveSubscene(SubScene _subScene)
		{
			SceneData data = _subScene.sceneData;
			if (!data)
			{
				return;
			}
			SceneArchive scene = getScene(_subScene.sceneAssetGuid);
			save(data.clients, scene.clients);
			save(data.flowers, scene.flowers);
		}

		public void saveAllSubScenes()
		{
			if (!Manager.world)
			{
				return;
			}
			// Walks every page of every region and saves only sub-scenes that exist and are
			// loaded.
			foreach (StreamingRegion region in Manager.world.allRegions)
			{
				foreach (StreamingPage page in region.allPages)
				{
					foreach (SubScene subScene in page.getSubScenes())
					{
						if (subScene && subScene.isLoaded)
						{
							saveSubscene(subScene);
						}
					}
				}
			}
		}

		public void updateUnlockedFlowerCount(SubScene _subScene)
		{
			// Saving first copies the sub-scene's current flower states into the containers, so
			// the count that follows includes them.
			saveSubscene(_subScene);
			countUnlockedFlowers();
		}

		private void countUnlockedFlowers()
		{
			// Recounted from zero across all scenes; only values that are boolean true count, so
			// false and non-bool entries are ignored.
			unlockedFlowerCount = 0;
			foreach (SceneArchive scene in scenes.Values)
			{
				unlockedFlowerCount += scene.flowers.persistent.count(v => v is bool && (bool)v);
			}
		}

		/// <summary>
		/// Adds an empty archive the first time a guid is asked for, so callers never get null.
		/// </summary>
		private SceneArchive getScene(string _guid)
		{
			SceneArchive scene;
			if (!scenes.TryGetValue(_guid, out scene))
			{
				scene = new SceneArchive();
				scenes.Add(_guid, scene);
			}
			return scene;
		}

		private static void read(SceneData.ArchiveClientRef[] _refs, Part _part, int _seasonChangeCount)
		{
			foreach (SceneData.ArchiveClientRef clientRef in _refs)
			{
				IArchiveClient client = clientRef.client as IArchiveClient;
				// Refs whose client is missing, destroyed, or does not implement IArchiveClient
				// are skipped.
				if (clientRef.client && client != null)
				{
					client.archive.read(clientRef.id, _part.persistent, _part.session, _seasonChangeCount);
				}
			}
		}

		private static void save(SceneData.ArchiveClientRef[] _refs, Part _part)
		{
			foreach (SceneData.ArchiveClientRef clientRef in _refs)
			{
				IArchiveClient client = clientRef.client as IArchiveClient;
				if (clientRef.client && client != null)
				{
					client.archive.save(clientRef.id, _part.persistent, _part.session);
				}
			}
		}

		#region json

		public JsonObject toJson()
		{
			var json = new JsonObject();
			foreach (KeyValuePair<string, SceneArchive> pair in scenes)
			{
				json.Add(pair.Key, new JsonObject
				{
					{"clients", pair.Value.clients.persistent},
					{"flowers", pair.Value.flowers.persistent},
				});
			}
			return json;
		}

		public void fromJson(JsonObject _json)
		{
			foreach (KeyValuePair<string, JsonValue> pair in _json)
			{
				SceneArchive scene = getScene(pair.Key);
				JsonValue value;
				// A missing key leaves that container as it was; pair.Value.Object assumes every
				// scene entry is a JSON object.
				if (pair.Value.Object.TryGetValue("clients", out value))
				{
					scene.clients.persistent = value;
				}
				if (pair.Value.Object.TryGetValue("flowers", out value))
				{
					scene.flowers.persistent = value;
				}
			}
			countUnlockedFlowers();
		}

		public static implicit operator JsonValue(WorldArchive value) { return new JsonValue(value.toJson()); }
		/// <summary>
		/// Builds a fresh archive, so converting from JSON never merges into an existing one.
		/// </summary>
		public static implicit operator WorldArchive(JsonValue value) { WorldArchive v = new WorldArchive(); v.fromJson(value.Object); return v; }

		#endregion
	}
}
