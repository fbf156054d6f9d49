/*
 * Stores user options as JSON. To save, preSave copies the live UserOptions values into the
 * fields, then toJson or the implicit conversion writes them under their field names. To load, the
 * implicit conversion from JsonValue starts from default values and fromJson overwrites only the
 * keys present. apply then pushes the result into UserOptions. Languages are stored as database
 * names rather than indices, so apply turns them back into indices through detectLanguage, falling
 * back to Steam, then the system language, then index 0.
 */
using UnityEngine;
using System;
using Boomlagoon.Json;

namespace ZaltaTia.Seasons {
	[Serializable]
	public class UserOptionsSave {

		/// <summary>
		/// These initial values remain when a key is absent from the loaded JSON.
		/// </summary>
		[SerializeField] private float	generalVolume = 1.0f;
		[SerializeField] private float	voiceVolume   = 1.0f;
		[SerializeField] private float	sfxVolume	  = 1.0f;
		[SerializeField] private float	musicVolume   = 1.0f;

		/// <summary>
		/// These hold database names. Null or empty makes detectLanguage skip straight to the Steam
		/// fallback.
		/// </summary>
		[SerializeField] private string languageText;
		[SerializeField] private string languageVoice;
		[SerializeField] private bool	subtitles = true;

		/// <summary>
		/// These default to 0 when absent from the JSON.
		/// </summary>
		[SerializeField] private int	resolutionWidth;
		[SerializeField] private int	resolutionHeight;
		[SerializeField] private bool	fullscreen = true;
		[SerializeField] private bool	vsync = true;
		[SerializeField] private bool	capFps = true;
		[SerializeField] private bool	vibrations = true;

		//--------------------------------------------------------------------------------------------------

		public JsonObject toJson() {
			// Keys come from nameof, so renaming a field changes its key and values saved under
			// the old name would no longer be read.
			return new JsonObject {
				{ nameof(generalVolume), (JsonValue)generalVolume },
				{ nameof(voiceVolume), (JsonValue)voiceVolume },
				{ nameof(sfxVolume), (JsonValue)sfxVolume },
				{ nameof(musicVolume), (JsonValue)musicVolume },

				{ nameof(languageText), languageText },
				{ nameof(languageVoice), languageVoice },
				{ nameof(subtitles), subtitles },

				{ nameof(resolutionWidth), resolutionWidth },
				{ nameof(resolutionHeight), resolutionHeight },
				{ nameof(fullscreen), fullscreen },
				{ nameof(vsync), vsync },
				{ nameof(capFps), capFps },
				{ nameof(vibrations), vibrations },
			};
		}

		//--------------------------------------------------------------------------------------------------

		public void fromJson(JsonObject _json) {
			JsonValue value;

			// A missing key leaves the current field value untouched, so calling fromJson on an
			// existing instance merges the JSON into it.
			if (_json.TryGetValue(nameof(generalVolume),	out value)) { generalVolume = (float)value;		}
			if (_json.TryGetValue(nameof(voiceVolume),		out value)) { voiceVolume = (float)value;		}
			if (_json.TryGetValue(nameof(sfxVolume),		out value)) { sfxVolume = (float)value;			}
			if (_json.TryGetValue(nameof(musicVolume),		out value)) { musicVolume = (float)value;		}

			if (_json.TryGetValue(nameof(languageText),		out value)) { languageText = (string)value;		}
			if (_json.TryGetValue(nameof(languageVoice),	out value)) { languageVoice = (string)value;	}
			if (_json.TryGetValue(nameof(subtitles),		out value)) { subtitles = (bool)value;			}

			if (_json.TryGetValue(nameof(resolutionWidth),	out value)) { resolutionWidth = (int)value;		}
			if (_json.TryGetValue(nameof(resolutionHeight),	out value)) { resolutionHeight = (int)value;	}
			if (_json.TryGetValue(nameof(fullscreen),		out value)) { fullscreen = (bool)value;			}
			if (_json.TryGetValue(nameof(vsync),			out value)) { vsync = (bool)value;				}
			if (_json.TryGetValue(nameof(capFps),			out value)) { capFps = (bool)value;				}
			if (_json.TryGetValue(nameof(vibrations),		out value)) { vibrations = (bool)value;			}
		}

		//--------------------------------------------------------------------------------------------------

		public static implicit operator JsonValue(UserOptionsSave value) {
			// This conversion writes whatever the fields hold, so preSave must run first to
			// capture the live settings.
			return new JsonValue(value.toJson());
		}

		//--------------------------------------------------------------------------------------------------

		public static implicit operator UserOptionsSave(JsonValue value) {
			UserOptionsSave data = new UserOptionsSave();
			// The value must be a JSON object. The fields start from their defaults and are
			// overwritten only where keys exist.
			data.fromJson(value.Object);
			return data;
		}

		//--------------------------------------------------------------------------------------------------

		public void preSave() {
			generalVolume = UserOptions.generalVolume;
			voiceVolume   = UserOptions.voiceVolume;
			sfxVolume	  = UserOptions.sfxVolume;
			musicVolume   = UserOptions.musicVolume;

			// The current language index is turned into its database name, so the save still
			// resolves correctly if the database arrays are reordered.
			languageText  = Manager.data.languagesDatabases[UserOptions.language]	.name;
			languageVoice = Manager.data.voicesDatabases[UserOptions.voicesLanguage].name;
			subtitles	  = UserOptions.subtitles;

			resolutionWidth  = UserOptions.resolutionWidth;
			resolutionHeight = UserOptions.resolutionHeight;
			fullscreen		 = UserOptions.fullscreen;
			vsync			 = UserOptions.vsync;
			capFps			 = UserOptions.capFps;
			vibrations		 = UserOptions.vibrations;
		}

		//--------------------------------------------------------------------------------------------------

		public void apply() {
			
			UserOptions.generalVolume = generalVolume;
			UserOptions.voiceVolume	  = voiceVolume;
			UserOptions.sfxVolume	  = sfxVolume;
			UserOptions.musicVolume	  = musicVolume;

			// Only the language settings go through lookup. All other fields are copied back
			// unchanged.
			UserOptions.language	   = detectLanguage(languageText,  Manager.data.languagesDatabases);
			UserOptions.voicesLanguage = detectLanguage(languageVoice, Manager.data.voicesDatabases);
			UserOptions.subtitles	   = subtitles;

			UserOptions.resolutionWidth  = resolutionWidth;
			UserOptions.resolutionHeight = resolutionHeight;
			UserOptions.fullscreen		 = fullscreen;
			UserOptions.vsync			 = vsync;
			UserOptions.capFps			 = capFps;
			UserOptions.vibrations		 = vibrations;
		}

		//--------------------------------------------------------------------------------------------------

		private static int detectLanguage(string _languageName, TextDatabase[] _availableLanguages) {
			// Lookup order is the saved name, then the Steam UI language, then the system
			// language. Example: if the saved "french" is absent but the Steam language "german"
			// sits at index 2, the result is 2.
			int index = findLanguage(_languageName, _availableLanguages, "user");
			if (index != -1) { return index; }

			_languageName = Steamworks.SteamUtils.GetSteamUILanguage();
			index = findLanguage(_languageName, _availableLanguages, "Steam");
			if (index != -1) { return index; }

			// The enum name is lowercased, so a system language of French is searched for as
			// "french".
			_languageName = Application.systemLanguage.ToString().ToLower();
			index = findLanguage(_languageName, _availableLanguages, "system");
			if (index != -1) { return index; }

			Debug.LogFormat("loading default language: 'english'");
			// Index 0 is the last resort, and the log assumes the first database is English.
			return 0;
		}

		//--------------------------------------------------------------------------------------------------

		private static int findLanguage(string _languageName, TextDatabase[] _availableLanguages, string _log) {
			// no value saved
			if (_languageName.isNullOrEmpty()) { return -1; }

			// try to load language
			Debug.LogFormat("trying to load {0} language: '{1}'", _log, _languageName);

			// check if the saved value is valid
			for (int i = 0; i < _availableLanguages.Length; i++) {
				// Names are compared exactly and case-sensitively, and the first match wins.
				if (_availableLanguages[i].name == _languageName) {
					return i;
				}
			}
			return -1;
		}

		//--------------------------------------------------------------------------------------------------
	}
}
