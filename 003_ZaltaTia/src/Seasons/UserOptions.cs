using UnityEngine;
using System.IO;
using Boomlagoon.Json;

namespace ZaltaTia.Seasons
{
	//! Options the player sets in the menus, kept in a file of their own.
	public static class UserOptions
	{
		// audio

		/// <summary>
		/// Applied at once to the listener, so it scales every sound.
		/// </summary>
		public static float generalVolume
		{
			get { return AudioListener.volume; }
			set { AudioListener.volume = value; }
		}

		public static float voiceVolume { get; set; } = 1.0f;
		public static float sfxVolume { get; set; } = 1.0f;
		public static float musicVolume { get; set; } = 1.0f;

		// language

		/// <summary>
		/// Indices into Manager.data.languagesDatabases and voicesDatabases.
		/// </summary>
		public static int language { get; set; }
		public static int voicesLanguage { get; set; }
		public static bool subtitles { get; set; } = true;

		// video: applied by applyScreenSettings only

		public static int resolutionWidth { get; set; }
		public static int resolutionHeight { get; set; }
		public static bool fullscreen { get; set; } = true;
		public static bool vsync { get; set; } = true;
		public static bool capFps { get; set; } = true;

		// gamepad

		public static bool vibrations { get; set; } = true;

		// life-cycle

		private static string optionsPath
		{
			get { return GameSaveUtility.productFolder + "/UserOptions.json"; }
		}

		//! Load options from the options file, or the defaults when there is none.
		public static void load()
		{
			UserOptionsSave options = new UserOptionsSave();

			if (File.Exists(optionsPath))
			{
				options.fromJson(JsonObject.Parse(File.ReadAllText(optionsPath)));
			}

			options.apply();
		}

		//! Save the current options.
		public static void save()
		{
			UserOptionsSave options = new UserOptionsSave();
			options.preSave();

			string json = options.toJson().ToString(true);
			Manager.platform.writeAllText(optionsPath, json, false);
		}

		/// <summary>
		/// A resolution of 0 (never chosen) keeps the current screen size.
		/// </summary>
		public static void applyScreenSettings()
		{
			if (resolutionWidth <= 0 || resolutionHeight <= 0)
			{
				resolutionWidth = Screen.currentResolution.width;
				resolutionHeight = Screen.currentResolution.height;
			}

			Screen.SetResolution(resolutionWidth, resolutionHeight, fullscreen);
			QualitySettings.vSyncCount = vsync ? 1 : 0;
			RenderOptions.capFrameRate = capFps;
		}
	}
}
