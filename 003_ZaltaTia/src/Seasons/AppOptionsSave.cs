/*
 * Holds a plain serializable snapshot of every AppOptions value, used both as inspector-editable
 * defaults and as the on-disk format. save copies the live AppOptions values into the fields, load
 * pushes the fields back into AppOptions, and overrideLoad applies a mostly fixed set on top.
 * toJson and fromJson map each field to a JSON key spelled like the field. Adding an option means
 * touching the field list, save, load, overrideLoad, toJson, fromJson and the matching AppOptions
 * property, or that path will not carry it.
 */
using Boomlagoon.Json;

namespace ZaltaTia.Seasons
{
	//! Serialized version of options to be edited in inspector.
	[System.Serializable]
	public class AppOptionsSave
	{
		/// <summary>
		/// fromJson reads enum fields back as an integer cast to the enum type, so renumbering an
		/// enum changes what stored files mean.
		/// </summary>
		public AppBootBehaviour appBootBehaviour;
		
		public bool preloadShaders;
		public int asyncUploadBufferSize;
		public int asyncUploadTimeSlice;
		public bool skipBuildBakedMeshes;
		public bool logBuildMeshDuration;
		
		public bool streamingPreloadAllPages;
		public bool streamingUseFadeBetweenRegions;
		public bool streamingDisplayLoadingInfoBetweenRegions;
		public bool streamingLoadLA;
		public bool streamingLoadSD;
		public StreamingPage.UnloadBehaviour streamingUnloadBehaviour;
		public SubSceneActivationMode streamingDebugActivationMode;
		public float streamingLoadingNotificationDuration;
		public bool streamingLogLoadingOperations;
		
		public bool logFileOperations;
		
		public bool fpsCounter;
		public bool fpsGraph;
		public bool debugPerformance;
		public bool buildNumber;
		public bool qaInfo;
		public bool vignette;
		public bool mouseCursor;
		
		public bool playerCheat;
		public bool updatePlayerOnFixedUpdate;

		public bool allowPlaytestTracker;

		/// <summary>
		/// AppOptions.init calls this right after load, so these assignments are final. Only
		/// asyncUploadBufferSize, asyncUploadTimeSlice and streamingPreloadAllPages come from this
		/// instance; the rest are constants. For example, a file with vignette set to false hides
		/// the vignette during load, and then this method makes it visible again.
		/// </summary>
		public void overrideLoad()
		{
			AppOptions.appBootBehaviour = AppBootBehaviour.SplashScreen;
			
			AppOptions.preloadShaders = true;
			AppOptions.asyncUploadBufferSize = asyncUploadBufferSize;
			AppOptions.asyncUploadTimeSlice = asyncUploadTimeSlice;
			AppOptions.skipBuildBakedMeshes = false;
			AppOptions.logBuildMeshDuration = false;
		
			// This property also keeps its loaded value, and its setter fires the
			// region-transition callback again here.
			AppOptions.streamingPreloadAllPages = streamingPreloadAllPages;
			AppOptions.streamingUseFadeBetweenRegions = true;
			AppOptions.streamingDisplayLoadingInfoBetweenRegions = false;
			AppOptions.streamingLoadLA = true;
			AppOptions.streamingLoadSD = true;
			AppOptions.streamingUnloadBehaviour = StreamingPage.UnloadBehaviour.All;
			AppOptions.streamingDebugActivationMode = SubSceneActivationMode.Default;
			AppOptions.streamingLoadingNotificationDuration = 0f;
			AppOptions.streamingLogLoadingOperations = false;
		
			AppOptions.logFileOperations = false;
		
			AppOptions.fpsCounter = false;
			AppOptions.fpsGraph = false;
			AppOptions.debugPerformance = false;
			AppOptions.buildNumber = false;
			AppOptions.qaInfo = false;
			AppOptions.vignette = true;
			AppOptions.mouseCursor = false;
		
			AppOptions.playerCheat = false;
			AppOptions.updatePlayerOnFixedUpdate = true;
			AppOptions.allowPlaytestTracker = false;
		}
		
		/// <summary>
		/// Assigns each AppOptions property in turn, so setter side effects happen immediately and
		/// one by one. These include Unity QualitySettings, the vignette GameObject and
		/// RegionTransition notifications.
		/// </summary>
		public void load()
		{
			AppOptions.appBootBehaviour = appBootBehaviour;
			
			AppOptions.preloadShaders = preloadShaders;
			AppOptions.asyncUploadBufferSize = asyncUploadBufferSize;
			AppOptions.asyncUploadTimeSlice = asyncUploadTimeSlice;
			AppOptions.skipBuildBakedMeshes = skipBuildBakedMeshes;
			AppOptions.logBuildMeshDuration = logBuildMeshDuration;
		
			AppOptions.streamingPreloadAllPages = streamingPreloadAllPages;
			// The streaming setters for preloadAllPages and useFadeBetweenRegions each notify
			// RegionTransition, so one load triggers two notifications.
			AppOptions.streamingUseFadeBetweenRegions = streamingUseFadeBetweenRegions;
			AppOptions.streamingDisplayLoadingInfoBetweenRegions = streamingDisplayLoadingInfoBetweenRegions;
			AppOptions.streamingLoadLA = streamingLoadLA;
			AppOptions.streamingLoadSD = streamingLoadSD;
			AppOptions.streamingUnloadBehaviour = streamingUnloadBehaviour;
			AppOptions.streamingDebugActivationMode = streamingDebugActivationMode;
			AppOptions.streamingLoadingNotificationDuration = streamingLoadingNotificationDuration;
			AppOptions.streamingLogLoadingOperations = streamingLogLoadingOperations;
		
			AppOptions.logFileOperations = logFileOperations;
		
			AppOptions.fpsCounter = fpsCounter;
			AppOptions.fpsGraph = fpsGraph;
			AppOptions.debugPerformance = debugPerformance;
			AppOptions.buildNumber = buildNumber;
			AppOptions.qaInfo = qaInfo;
			AppOptions.vignette = vignette;
			AppOptions.mouseCursor = mouseCursor;
		
			AppOptions.playerCheat = playerCheat;
			AppOptions.updatePlayerOnFixedUpdate = updatePlayerOnFixedUpdate;
			AppOptions.allowPlaytestTracker = allowPlaytestTracker;
		}

		/// <summary>
		/// Pulls every live AppOptions value into the fields, the reverse direction of load; the
		/// constant-false display and cheat properties always store false.
		/// </summary>
		public void save()
		{
			appBootBehaviour = AppOptions.appBootBehaviour;
			
			preloadShaders = AppOptions.preloadShaders;
			asyncUploadBufferSize = AppOptions.asyncUploadBufferSize;
			asyncUploadTimeSlice = AppOptions.asyncUploadTimeSlice;
			skipBuildBakedMeshes = AppOptions.skipBuildBakedMeshes;
			logBuildMeshDuration = AppOptions.logBuildMeshDuration;
		
			streamingPreloadAllPages = AppOptions.streamingPreloadAllPages;
			streamingUseFadeBetweenRegions = AppOptions.streamingUseFadeBetweenRegions;
			streamingDisplayLoadingInfoBetweenRegions = AppOptions.streamingDisplayLoadingInfoBetweenRegions;
			streamingLoadLA = AppOptions.streamingLoadLA;
			streamingLoadSD = AppOptions.streamingLoadSD;
			streamingUnloadBehaviour = AppOptions.streamingUnloadBehaviour;
			streamingDebugActivationMode = AppOptions.streamingDebugActivationMode;
			streamingLoadingNotificationDuration = AppOptions.streamingLoadingNotificationDuration;
			streamingLogLoadingOperations = AppOptions.streamingLogLoadingOperations;
		
			logFileOperations = AppOptions.logFileOperations;
		
			fpsCounter = AppOptions.fpsCounter;
			fpsGraph = AppOptions.fpsGraph;
			debugPerformance = AppOptions.debugPerformance;
			buildNumber = AppOptions.buildNumber;
			qaInfo = AppOptions.qaInfo;
			vignette = AppOptions.vignette;
			mouseCursor = AppOptions.mouseCursor;
		
			playerCheat = AppOptions.playerCheat;
			updatePlayerOnFixedUpdate = AppOptions.updatePlayerOnFixedUpdate;
			allowPlaytestTracker = AppOptions.allowPlaytestTracker;
		}
		
		/// <summary>
		/// Keys match the field names and fromJson looks up the same strings, so renaming a key on
		/// only one side stops that option from round-tripping.
		/// </summary>
		public JsonObject toJson()
		{
			return new JsonObject
			{
				{ "appBootBehaviour", appBootBehaviour },
				
				{ "preloadShaders", preloadShaders },
				{ "asyncUploadBufferSize", asyncUploadBufferSize },
				{ "asyncUploadTimeSlice", asyncUploadTimeSlice },
				{ "skipBuildBakedMeshes", skipBuildBakedMeshes },
				{ "logBuildMeshDuration", logBuildMeshDuration },

				{ "streamingPreloadAllPages", streamingPreloadAllPages },
				{ "streamingUseFadeBetweenRegions", streamingUseFadeBetweenRegions },
				{ "streamingDisplayLoadingInfoBetweenRegions", streamingDisplayLoadingInfoBetweenRegions },
				{ "streamingLoadLA", streamingLoadLA },
				{ "streamingLoadSD", streamingLoadSD },
				{ "streamingUnloadBehaviour", streamingUnloadBehaviour },
				{ "streamingDebugActivationMode", streamingDebugActivationMode },
				{ "streamingLoadingNotificationDuration", streamingLoadingNotificationDuration },
				{ "streamingLogLoadingOperations", streamingLogLoadingOperations },

				{ "logFileOperations", logFileOperations },

				{ "fpsCounter", fpsCounter },
				{ "fpsGraph", fpsGraph },
				{ "debugPerformance", debugPerformance },
				{ "buildNumber", buildNumber },
				{ "qaInfo", qaInfo },
				{ "vignette", vignette },
				{ "mouseCursor", mouseCursor },
				
				{ "playerCheat", playerCheat },
				{ "updatePlayerOnFixedUpdate", updatePlayerOnFixedUpdate },
				{ "allowPlaytestTracker", allowPlaytestTracker },
			};
		}
		
		/// <summary>
		/// Only overwrites fields whose key is present, so a partial file merges onto whatever this
		/// instance already holds, and keys not listed here are ignored. For example, a file
		/// containing only asyncUploadBufferSize 16 changes that field and leaves the other 25
		/// untouched.
		/// </summary>
		public void fromJson(JsonObject _json)
		{
			// Reused for every lookup; each block reads it only after a successful TryGetValue.
			JsonValue jv;
			
			if(_json.TryGetValue("appBootBehaviour", out jv))
			{
				// The JSON value is converted to an int, then cast to the enum with no range
				// check, so an unlisted number becomes an undefined enum value.
				appBootBehaviour = (AppBootBehaviour)(int)jv;
			}
			
			if(_json.TryGetValue("preloadShaders", out jv))
			{
				preloadShaders = (bool)jv;
			}
			
			if(_json.TryGetValue("asyncUploadBufferSize", out jv))
			{
				asyncUploadBufferSize = (int)jv;
			}
			
			if(_json.TryGetValue("asyncUploadTimeSlice", out jv))
			{
				asyncUploadTimeSlice = (int)jv;
			}
			
			if(_json.TryGetValue("skipBuildBakedMeshes", out jv))
			{
				skipBuildBakedMeshes = (bool)jv;
			}
			
			if(_json.TryGetValue("logBuildMeshDuration", out jv))
			{
				logBuildMeshDuration = (bool)jv;
			}
			
			if(_json.TryGetValue("streamingPreloadAllPages", out jv))
			{
				streamingPreloadAllPages = (bool)jv;
			}
			
			if(_json.TryGetValue("streamingUseFadeBetweenRegions", out jv))
			{
				streamingUseFadeBetweenRegions = (bool)jv;
			}
			
			if(_json.TryGetValue("streamingDisplayLoadingInfoBetweenRegions", out jv))
			{
				streamingDisplayLoadingInfoBetweenRegions = (bool)jv;
			}
			
			if(_json.TryGetValue("streamingLoadLA", out jv))
			{
				streamingLoadLA = (bool)jv;
			}
			
			if(_json.TryGetValue("streamingLoadSD", out jv))
			{
				streamingLoadSD = (bool)jv;
			}
			
			if(_json.TryGetValue("streamingUnloadBehaviour", out jv))
			{
				streamingUnloadBehaviour = (StreamingPage.UnloadBehaviour)(int)jv;
			}
			
			if(_json.TryGetValue("streamingDebugActivationMode", out jv))
			{
				streamingDebugActivationMode = (SubSceneActivationMode)(int)jv;
			}
			
			if(_json.TryGetValue("streamingLoadingNotificationDuration", out jv))
			{
				streamingLoadingNotificationDuration = (float)jv;
			}
			
			if(_json.TryGetValue("streamingLogLoadingOperations", out jv))
			{
				streamingLogLoadingOperations = (bool)jv;
			}
			
			if(_json.TryGetValue("logFileOperations", out jv))
			{
				logFileOperations = (bool)jv;
			}
			
			if(_json.TryGetValue("fpsCounter", out jv))
			{
				fpsCounter = (bool)jv;
			}
			
			if(_json.TryGetValue("fpsGraph", out jv))
			{
				fpsGraph = (bool)jv;
			}
			
			if(_json.TryGetValue("debugPerformance", out jv))
			{
				debugPerformance = (bool)jv;
			}
			
			if(_json.TryGetValue("buildNumber", out jv))
			{
				buildNumber = (bool)jv;
			}
			
			if(_json.TryGetValue("qaInfo", out jv))
			{
				qaInfo = (bool)jv;
			}
			
			if(_json.TryGetValue("vignette", out jv))
			{
				vignette = (bool)jv;
			}
			
			if(_json.TryGetValue("mouseCursor", out jv))
			{
				mouseCursor = (bool)jv;
			}
			
			if(_json.TryGetValue("playerCheat", out jv))
			{
				playerCheat = (bool)jv;
			}
			
			if(_json.TryGetValue("updatePlayerOnFixedUpdate", out jv))
			{
				updatePlayerOnFixedUpdate = (bool)jv;
			}
			
			if(_json.TryGetValue("allowPlaytestTracker", out jv))
			{
				allowPlaytestTracker = (bool)jv;
			}
		}
		
		/// <summary>
		/// Lets an AppOptionsSave be used wherever a JsonValue is expected by wrapping its toJson
		/// object.
		/// </summary>
		public static implicit operator JsonValue(AppOptionsSave _value)
		{
			return new JsonValue(_value.toJson());
		}
		
		/// <summary>
		/// Builds a fresh instance, so keys absent from the JSON leave false, zero or the enum's
		/// zero value rather than any build default; the value's Object is passed straight to
		/// fromJson.
		/// </summary>
		public static implicit operator AppOptionsSave(JsonValue _value)
		{
			var save = new AppOptionsSave();
			save.fromJson(_value.Object);
			
			return save;
		}
	}
}
