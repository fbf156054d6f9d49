/*
 * Keeps one GameSaveSlot per save file and tracks which slot is active. refresh rebuilds every
 * slot from storage, counts the existing ones and picks the newest as lastUsedSlot. load and
 * saveToStorage then read and write through that active slot, so lastUsedSlot must be set by
 * refresh, setActiveSlot or load before a save is written.
 */
using System;
using Swing;
using ZaltaTia;
using UnityEngine;
using Object = UnityEngine.Object;


namespace ZaltaTia.Seasons
{
	public class GameSaveManager
	{
		public const int slotCount = 3;

		public readonly GameSaveSlot[] slots = new GameSaveSlot[slotCount];

		/// <summary>
		/// Cached per slot by refresh: the write date and last region, or a zero date and None for
		/// a missing file.
		/// </summary>
		private DateTime[] slotsDate = new DateTime[slotCount];
		private RegionId[] slotsRegion = new RegionId[slotCount];

		public int usedSlotCount { get; private set; }

		public int lastUsedSlot { get; private set; }

		public void init()
		{
			refresh();
		}

		public void refresh()
		{
			usedSlotCount = 0;
			// Stays -1 when no slot file exists, and that value is stored in lastUsedSlot.
			var _last_slot = -1;
			// Starts at DateTime's default, so any existing slot with a later time wins. Because
			// the comparison is strict, a tie keeps the lower index.
			var _last_slot_write_time = new DateTime();
			for (var _i = 0; _i < slotCount; ++_i)
			{
				// New slot objects replace the old ones on every refresh, so references to earlier
				// entries no longer match what slots holds.
				var _slot = new GameSaveSlot(_i);
				slots[_i] = _slot;
				_slot.init();

				if (!_slot.exists)
				{
					slotsDate[_i] = new DateTime(0L);
					slotsRegion[_i] = RegionId.None;
					continue;
				}
				++usedSlotCount;

				var _write_time = _slot.lastWriteTime;
				if (_write_time > _last_slot_write_time)
				{
					_last_slot_write_time = _write_time;
					_last_slot = _i;
				}

				slotsDate[_i] = _write_time;
				slotsRegion[_i] = _slot.lastRegion;
			}

			lastUsedSlot = _last_slot;
			PlatformManager.logFileOp(LogType.Log, "found {0}/{1} save slots, last used: {2}", usedSlotCount, slotCount, lastUsedSlot);
		}

		public void setActiveSlot(int _slotIndex)
		{
			lastUsedSlot = _slotIndex;
		}

		public GameSave load(int _slotIndex)
		{
			// Set first so the fallback save below is written to this same slot.
			lastUsedSlot = _slotIndex;

			var _slot = slots[_slotIndex];
			string _content;
			try
			{
				if (_slot.readContent(out _content))
					return GameSave.parseFromJson(_content);
			}
			catch (Exception _e)
			{
				// A parse failure lands here, and control falls through to overwrite the slot with
				// a fresh save.
				Debug.LogError("loading incompatible file on slot {0}, reinitializing save!\n{1}".format(_slotIndex, _e.Message));
			}

			// Reached when readContent returns false or parsing throws. The new save is written
			// without world data and without forcing, so it is skipped while saving is disallowed.
			var _new_save = GameSave.createNew();
			saveToStorage(_new_save, false, 0, false, false);

			return _new_save;
		}

		public void saveToStorage(GameSave _save, bool _saveWorld = true, float _notificationDelay = 0f, bool _checkpointOnly = false, bool _forceSave = false)
		{
			// Unless _forceSave is true, nothing is written while Manager.main.allowSave is false.
			if (!_forceSave && !Manager.main.allowSave)
				return;

			try
			{
				var _slot = slots[lastUsedSlot];

				_save.writeDate();
				_slot.writeContent(_save.saveToJson(_saveWorld, _checkpointOnly));

				// A negative delay suppresses the notification; zero or more shows it after that
				// delay.
				if (_notificationDelay >= 0f)
					Manager.ui.saveNotification.display(_notificationDelay);
			}
			catch (Exception _e)
			{
				Debug.LogError("error while saving save slot {0}\n{1}".format(lastUsedSlot, _e.Message));
			}
		}

		public void delete(int _slotIndex)
		{
			var _slot = slots[_slotIndex];
			_slot.delete();
		}

		public int getUnlockedFlowerCountMax()
		{
			try
			{
				// Rescans every slot file first, so the maximum reflects what is on disk now, not
				// an earlier refresh.
				refresh();

				int _current_max = 0;
				for (int _i = 0; _i < slots.Length; _i++)
				{
					var _slot = slots[_i];
					if (_slot == null)
						continue;
					
					_current_max = Mathf.Max(slots[_i].flowerCount, _current_max);
				}

				return _current_max;
			}
			catch (Exception _e)
			{
				Debug.LogError(_e.Message);
			}

			return 0;
		}

	}
}
