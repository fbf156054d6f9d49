/*
 * Base manager that starts the Steam API during init, runs its callbacks on each Update and shuts
 * it down on destroy. Init quits the application in three cases: a steam_appid.txt file sits
 * beside the data folder, Steam asks to relaunch the app, or the native library is missing.
 * Otherwise isInit records whether SteamAPI.Init succeeded, and it gates Update and OnDestroy.
 */
using System;
using System.Text;
using Steamworks;
using Swing;
using ZaltaTia;
using UnityEngine;
using Object = System.Object;
using System.IO;

namespace ZaltaTia.Seasons
{
	public abstract class SteamManager : BaseManager
	{
		public const uint appId = 0u;


		public bool isInit { get; private set; }

		protected override void initInternal()
		{
			// Registered before any early return, so Manager.steam is set even when the
			// application then quits.
			Manager.steam = this;

			Packsize.Test();
			DllCheck.Test();

			try
			{
				if (denuvoShouldQuit())
				{
					Application.Quit();
					return;
				}

				if (SteamAPI.RestartAppIfNecessary(new AppId_t(appId)))
				{
					Application.Quit();
					return;
				}
			}
			catch (DllNotFoundException)
			{
				Application.Quit();
				return;
			}

			isInit = SteamAPI.Init();

			if (isInit)
			{
				// Routes Steam warning text to the Unity log, only after a successful init.
				SteamClient.SetWarningMessageHook(onSteamWarningMessage);
			}
		}

		private static void onSteamWarningMessage(int nSeverity, StringBuilder pchDebugText)
		{
			Debug.LogWarning(pchDebugText);
		}

		private bool denuvoShouldQuit()
		{
			var path = Application.dataPath;
			// Cuts Application.dataPath at its last slash to get the parent folder. For example,
			// "/Game/Game_Data" becomes "/Game/".
			path = path.Substring(0, path.LastIndexOf('/')) + "/";
			return File.Exists(path + "steam_appid.txt");
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Manager.steam = null;

			// Shutdown is called only when Init succeeded.
			if (!isInit)
				return;

			SteamAPI.Shutdown();
		}

		protected override void Update()
		{
			base.Update();

			if (!isInit)
				return;

			SteamAPI.RunCallbacks();
		}
	}
}
