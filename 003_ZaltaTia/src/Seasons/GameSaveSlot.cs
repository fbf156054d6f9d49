/*
 * Wraps one save file named "save N" and caches summary data read from it. init parses the whole
 * file to fill completion, flowerCount, lastRegion and lastWriteTime. All reads, writes and
 * deletes go through Manager.platform.
 */
using System;
using System.IO;
using ZaltaTia;
using UnityEngine;
using Object = UnityEngine.Object;


namespace ZaltaTia.Seasons
{
	public class GameSaveSlot
	{
		private readonly FileInfo file;

		public GameSaveSlot(int _slotIndex)
		{
			var _path = GameSaveUtility.getSavePath("save {0}".format(_slotIndex));
			file = new FileInfo(_path);
		}

		internal void refreshInfo()
		{
			init();
		}

		public void init()
		{
			try
			{
				string _content;
				var _loaded = readContent(out _content);

				var _save = _loaded ? GameSave.parseFromJson(_content) : null;
				completion = _loaded ? _save.completion : 0f;
				// The file time is only the fallback. The date stored inside the save replaces it
				// when that date is present and parses with the invariant culture.
				lastWriteTime = file.LastWriteTime;


				DateTime _save_datetime;
				if (_loaded && !_save.date.isNullOrEmpty() && DateTime.TryParse(_save.date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _save_datetime))
					lastWriteTime = _save_datetime;

				lastRegion = (_loaded) ? _save.lastRegion : RegionId.None;

				flowerCount = _loaded ? _save.worldArchive.unlockedFlowerCount : 0;
			}
			catch (Exception e)
			{
				// On any failure, completion becomes -1 and the time and region are reset, while
				// flowerCount keeps its previous value.
				Debug.Log("Error while loading info for game slot " + file);
				Debug.Log(e.Message);
				lastWriteTime = new DateTime();
				completion = -1f;
				lastRegion = RegionId.None;
			}
		}

		public float completion {get; private set; }

		public int flowerCount { get; private set; }

		public bool exists
		{
			get { return file.Exists; }
		}

		public DateTime lastWriteTime { get; private set; }

		public RegionId lastRegion { get; private set; }

		public string lastRegionLocalizedName
		{
			get
			{
				// None gives an empty string instead of a language lookup.
				if (lastRegion == RegionId.None)
					return "";
				return lastRegion.localizedName();
			}
		}

		public bool readContent(out string _content)
		{
			return Manager.platform.readAllText(file, out _content, true);
		}

		public void writeContent(string _content)
		{
			Manager.platform.writeAllText(file, _content, true);
		}

		public void delete()
		{
			Manager.platform.delete(file, true);
		}
	}



}
