using UnityEngine;

namespace ZaltaTia
{
	/// <summary>
	/// The scenes of the build with their asset guids, so that a scene referenced by guid can be
	/// loaded by its build index.
	/// </summary>
	public abstract class BuildSceneTable : BaseScriptableObject
	{
		public static BuildSceneTable instance;

		public BuildScene[] scenes;

		/// <summary>
		/// The most recently enabled table becomes the shared instance.
		/// </summary>
		protected override void OnEnable()
		{
			dummy_OnEnable();
			instance = this;
		}

		/// <summary>
		/// Null when no scene of the build has that guid.
		/// </summary>
		public BuildScene findFromAssetGUID(string _guid)
		{
			for (int i = 0; i < scenes.Length; i++)
			{
				if (scenes[i].assetGuid == _guid)
				{
					return scenes[i];
				}
			}
			return null;
		}
	}
}
