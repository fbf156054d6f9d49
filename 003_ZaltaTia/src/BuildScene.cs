using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaltaTia
{
	/// <summary>
	/// A scene of the build, known by its asset guid and loaded by its build index. handle is the
	/// loaded scene; it is invalid until load or loadAsync has run.
	/// </summary>
	[Serializable]
	public class BuildScene
	{
		public string assetGuid;
		public int index;

		[NonSerialized]
		public Scene handle;

		public void load(bool _additive)
		{
			SceneManager.LoadScene(index, _additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			handle = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
		}

		public AsyncOperation loadAsync(bool _additive)
		{
			AsyncOperation operation = SceneManager.LoadSceneAsync(index, _additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			handle = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
			return operation;
		}

		/// <summary>
		/// False when the scene is not loaded or the engine refuses to unload it.
		/// </summary>
		public bool unload()
		{
			if (!handle.IsValid() || SceneManager.UnloadSceneAsync(handle) == null)
			{
				return false;
			}
			handle = default(Scene);
			return true;
		}
	}
}
