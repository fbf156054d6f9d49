/*
 * Static access point for options that can change at runtime. Most properties forward to
 * Manager.data render and streaming settings, Unity QualitySettings or MeshManager; a few keep
 * their own value, and several always read false and ignore writes. load and reset both go through
 * init, which picks a default AppOptionsSave and optionally merges the JSON options file into it.
 * init then applies that snapshot with load followed by overrideLoad, so the overriding values
 * win. save captures the live values into a fresh AppOptionsSave and writes its JSON to
 * optionsPath. Manager.data and Manager.ui must exist before any of this runs, since the
 * properties read them directly.
 */
using UnityEngine;
using System.Diagnostics;
using System.IO;
using Boomlagoon.Json;
using MeshManager = Swing.Geometry.MeshManager;

namespace ZaltaTia.Seasons
{
	//! Options that can be changed while the game is running.
	public static class AppOptions
	{
		/// <summary>
		/// Held only in this class and starts at the enum's zero value until init assigns it.
		/// </summary>
		public static AppBootBehaviour appBootBehaviour
		{
			get;
			set;
		}
		
		// render
		
		public static bool preloadShaders
		{
			get { return Manager.data.render.preloadShaders; }
			set { Manager.data.render.preloadShaders = value; }
		}
		
		public static int asyncUploadBufferSize
		{
			// This is a process-wide Unity quality setting, not kept in Manager.data, so only save
			// and the options file carry it across runs.
			get { return QualitySettings.asyncUploadBufferSize; }
			set { QualitySettings.asyncUploadBufferSize = value; }
		}
		
		public static int asyncUploadTimeSlice
		{
			get { return QualitySettings.asyncUploadTimeSlice; }
			set { QualitySettings.asyncUploadTimeSlice = value; }
		}
		
		// geometry
	
		public static bool skipBuildBakedMeshes
		{
			get { return MeshManager.skipBuildBakedMeshes; }
			set { MeshManager.skipBuildBakedMeshes = value; }
		}
		
		public static bool logBuildMeshDuration
		{
			get { return MeshManager.logBuildMeshDuration; }
			set { MeshManager.logBuildMeshDuration = value; }
		}
		
		// streaming
		
		public static bool streamingPreloadAllPages
		{
			get { return Manager.data.streaming.preloadAllPages; }
			set
			{
				Manager.data.streaming.preloadAllPages = value;
				
				// Called because effective preloadAllPages is depending of the loadSD flag.
				RegionTransition.onStreamingSettingsChanged();
			}
		}
		
		public static bool streamingUseFadeBetweenRegions
		{
			get { return Manager.data.streaming.debugUseFadeBetweenRegions; }
			set
			{
				Manager.data.streaming.debugUseFadeBetweenRegions = value;
				
				// Called to set physic and physic object visibility, but also to hide loading-UI.
				RegionTransition.onStreamingSettingsChanged();
			}
		}
		
		public static bool streamingDisplayLoadingInfoBetweenRegions
		{
			get { return Manager.data.streaming.debugDisplayLoadingInfoBetweenRegions; }
			set { Manager.data.streaming.debugDisplayLoadingInfoBetweenRegions = value; }
		}

		public static bool streamingLoadLA
		{
			get { return Manager.data.streaming.loadLA; }
			set { Manager.data.streaming.loadLA = value; }
		}

		public static bool streamingLoadSD
		{
			get { return Manager.data.streaming.loadSD; }
			set { Manager.data.streaming.loadSD = value; }
		}
		
		public static StreamingPage.UnloadBehaviour streamingUnloadBehaviour
		{
			get { return Manager.data.streaming.triggerUnloadBehaviour; }
			set { Manager.data.streaming.triggerUnloadBehaviour = value; }
		}
		
		public static SubSceneActivationMode streamingDebugActivationMode
		{
			get { return Manager.data.streaming.debugActivationMode; }
			set { Manager.data.streaming.debugActivationMode = value; }
		}

		public static float streamingLoadingNotificationDuration
		{
			get { return Manager.data.streaming.debugLoadingNotificationDuration; }
			set { Manager.data.streaming.debugLoadingNotificationDuration = value; }
		}
		
		public static bool streamingLogLoadingOperations
		{
			get { return Manager.data.streaming.logLoadingOperations; }
			set { Manager.data.streaming.logLoadingOperations = value; }
		}
		
		public static bool logFileOperations
		{
			get;
			set;
		}
		
		// display
		
		public static bool fpsCounter
		{
			// Reads are always false and assignments are discarded, so save stores false and load
			// has no effect on it; the same holds for the other constant-false properties below.
			get { return false; }
			set { }
		}
		
		public static bool fpsGraph
		{
			get { return false; }
			set { }
		}
		
		public static bool debugPerformance
		{
			get { return false; }
			set { }
		}
		
		public static bool buildNumber
		{
			get { return false; }
			set { }
		}
		
		public static bool qaInfo
		{
			get { return false; }
			set { }
		}

		public static bool vignette
		{
			// Reflects the vignette GameObject's own active flag, so a hidden parent does not make
			// this read false.
			get { return Manager.ui.vignette.activeSelf; }
			set { Manager.ui.vignette.SetActive(value); }
		}
		
		public static bool mouseCursor
		{
			get {  return Manager.ui.mouseCursorVisible; }
			set { Manager.ui.mouseCursorVisible = value;  }
		}
		
		// gameplay/cheats
		
		public static bool playerCheat
		{
			get { return false; }
			set { }
		}

		public static bool updatePlayerOnFixedUpdate
		{
			get;
			set;
		}

		public static bool allowPlaytestTracker
		{
			get;
			set;
		}
		
		// life-cycle
		
		//! Force options to default values.
		public static void reset()
		{
			// Skips the options file, so the result is the editor capture or the build default
			// with overrideLoad applied on top.
			init(false);
		}
		
		//! Load options from option file or default values when no files are found.
		public static void load()
		{
			init(true);
		}
		
		private static string optionsPathBesideExecutable
		{
			get
			{
				// For example, an executable at Game.exe yields Game.ini in the same folder.
				string path = Process.GetCurrentProcess().MainModule.FileName;
				return Path.ChangeExtension(path, ".ini");
			}
		}

		private static string optionsPathInProductFolder
		{
			get
			{
				return GameSaveUtility.productFolder + "/AppOptions.ini.json";
			}
		}

		private static string optionsPath
		{
			get
			{
				// Checked on every access, so the file beside the executable wins as soon as it
				// exists, and save then writes there too; otherwise both reading and writing use
				// the product folder.
				if(!File.Exists(optionsPathBesideExecutable))
				{
					return optionsPathInProductFolder;
				}
				
				return optionsPathBesideExecutable;
			}
		}

		private static void init(bool _fromFile)
		{
			AppOptionsSave options;
			
			// When in editor, the default app options are the one used in the editor.
			if(Application.isEditor)
			{
				options = new AppOptionsSave();
				// Captures the current live values as the defaults, so in the editor a load with
				// no file re-applies what is already set before overrideLoad runs.
				options.save();
			}
			// Build case.
			else
			{
				// Choose the default game options to use when no option file is found.
				options = UnityEngine.Debug.isDebugBuild? Manager.data.optionsForDevBuild : Manager.data.optionsForBuild;
			}
			
			// load options from ini file if it exists
			if(_fromFile && File.Exists(optionsPath))
			{
				// Keys absent from the file keep the defaults chosen above; both candidate paths
				// are parsed as JSON, the .ini one included.
				string jsonString = File.ReadAllText(optionsPath);
				JsonObject json = JsonObject.Parse(jsonString);
				
				options.fromJson(json);
			}
			
			// Order matters: overrideLoad runs last and forces constants over everything except
			// asyncUploadBufferSize, asyncUploadTimeSlice and streamingPreloadAllPages, which keep
			// the loaded values.
			options.load();
			options.overrideLoad();
		}

		//! Save the current options.
		public static void save()
		{
			// capture the current option values
			var options = new AppOptionsSave();
			// Reads every property back, so the constant-false ones always come out false.
			options.save();
			
			string json = options.toJson().ToString(true);
			// Writes to whichever path optionsPath resolves to at this moment.
			Manager.platform.writeAllText(optionsPath, json, false);
		}
	}
}
