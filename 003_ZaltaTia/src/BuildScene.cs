using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaltaTia
{
	/// <summary>
	/// A scene of the build, known by its asset guid. handle is the loaded scene; it is invalid
	/// until load or loadAsync has run.
	/// </summary>
	[Serializable]
	public class BuildScene
	{
		public string assetGuid;
		public string name;
		public int index;

		[NonSerialized]
		public Scene handle;

		public void load(bool _additive)
		{
			SceneManager.LoadScene(name, _additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			handle = SceneManager.GetSceneByName(name);
		}

		public AsyncOperation loadAsync(bool _additive)
		{
			AsyncOperation operation = SceneManager.LoadSceneAsync(name, _additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			handle = SceneManager.GetSceneByName(name);
			return operation;
		}

		/// <summary>
		/// False when the scene is not loaded, so there is nothing to unload.
		/// </summary>
		public bool unload()
		{
			if (!handle.IsValid())
			{
				return false;
			}
			SceneManager.UnloadSceneAsync(handle);
			handle = default(Scene);
			return true;
		}
	}
}
