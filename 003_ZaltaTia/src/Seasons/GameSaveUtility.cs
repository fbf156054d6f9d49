using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// The game's files live in the product folder (Application.persistentDataPath): the options
	/// file at its root, the save slots in its Saves folder.
	/// </summary>
	public static class GameSaveUtility
	{
		public static string productFolder
		{
			get { return Application.persistentDataPath; }
		}

		public static string getSavePath(string _fileName)
		{
			return productFolder + "/Saves/" + _fileName;
		}
	}
}
