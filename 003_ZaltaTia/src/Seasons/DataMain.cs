/*
 * Holds the game's shared configuration asset as an abstract ScriptableObject: app options for
 * development and release builds, render data, gameplay tables, UI form databases, localization
 * text databases, streaming settings and build tables. Most members are references assigned in the
 * inspector. The only logic is the text database lookup. The two properties index the language
 * arrays directly with the indices stored in UserOptions, and getVoiceDataBase does the same
 * lookup with a range check.
 */
using System;

using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class DataMain : BaseScriptableObject
	{
		#region Fields
		
		#region AppOptions
		[Header("AppOptions")]

		public AppOptionsSave optionsForDevBuild;
		public AppOptionsSave optionsForBuild;

		#endregion // AppOptions

		#region Render

		[Header("Render")]

		public RenderManagerData		render;

		#endregion

		#region Gameplay

		[Header("Gameplay")]

		public GameMaterial				defaultGameMaterial;
		
		public QuestDefinition			quest;
		
		public AchievementTable			achievementTable;

		#endregion // Gameplay

		#region UI

		[Header("UI")]

		public UI.FormControlDatabase	formControlDatabaseDebug;
		public UI.FormControlDatabase	formControlDatabaseGame;

		#endregion // UI

		#region Misc

		[Header("Misc")]

		public RuntimeAnimatorController	forwardBackwardAnimationController;
		public AnimationClip				forwardBackwardAnimationClip;

		#endregion // Misc

		#region Localization
		[Header("Localization")]

		public TextDatabase[]			languagesDatabases;
		public TextDatabase[]			voicesDatabases;
		#endregion
		#region Streaming

		[Header("Streaming")]

		[Flatten(false)]
		public Streaming				streaming;

		#endregion // Streaming

		#region BuildScriptableValues

		[Header("Build")]

		public SortingLayerTable		sortingLayerTable;
		public BuildSceneTable			sceneTable;
		public QuestProgressSkipTable	progressSkipTable;
		public Build					build;

		#endregion // BuildScriptableValues
		#endregion // Fields
		/// <summary>
		/// Indexes directly with UserOptions.language, so an index outside the array throws
		/// IndexOutOfRangeException instead of returning null; the stored option must match the
		/// array order.
		/// </summary>
		public TextDatabase languageDatabase{
			get{
				return languagesDatabases[UserOptions.language];
			}
		}
		public TextDatabase voicesDatabase{
			get{
				return voicesDatabases[UserOptions.voicesLanguage];
			}
		}
		/// <summary>
		/// Range-checked form of voicesDatabase: returns null when the array fails isNullOrEmpty or
		/// the index lies outside 0..Length-1, e.g. index 2 with two entries returns null.
		/// </summary>
		public TextDatabase getVoiceDataBase(int _languageIndex){
			if(voicesDatabases.isNullOrEmpty() || _languageIndex < 0 || _languageIndex >= voicesDatabases.Length){
				return null;
			}
			return voicesDatabases[_languageIndex];
		}

		#region Types

		#region Streaming

		/// <summary>
		/// Streaming switches edited in the inspector. loadLA and loadSD start enabled, and every
		/// debug and logging option starts disabled.
		/// </summary>
		[Serializable]
		public class Streaming
		{
			public bool loadLA			= true;
			public bool loadSD			= true;

			public bool preloadAllPages	= false;

			public bool debugUseFadeBetweenRegions = false;

			public bool debugDisplayLoadingInfoBetweenRegions = false;

			public StreamingPage.UnloadBehaviour	triggerUnloadBehaviour;

			public bool logLoadingOperations = false;

			[Tooltip("<= 0 : don't show")]
			public float debugLoadingNotificationDuration = 0f;

			public SubSceneActivationMode debugActivationMode;
		}

		#endregion // Streaming

		#region BuildScriptableValues

		[Serializable]
		public struct Build
		{
			public int	number;
			public string	changeset;
			public string	comment;
			public string	packageType;
			public string	platformCode;
			public string	platformDefineSymbol;

			#region Methods

			/// <summary>
			/// Formats only the build number; changeset, comment and platform fields are left out
			/// of the text.
			/// </summary>
			public override string ToString()
			{
				return "{0}".format(number);
			}

			#endregion // Methods
		}

		#endregion // BuildScriptableValues

		#endregion // Types
	}
}
