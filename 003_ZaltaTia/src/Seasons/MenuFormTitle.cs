/*
 * Builds and drives a paged menu that serves as both the title menu and the in-game pause menu.
 * The current Page value decides which populate method fills the shared Form. changePage saves the
 * previous page and its selection on a history stack when moving forward, and goBack pops that
 * stack. update runs per-frame input for the pages that need it. Move, submit and back events from
 * form elements pass through three stored delegates to the public onElement callbacks. Game start,
 * quit, teleport and credits run through Manager and the owning TitleMenu, and the quit
 * confirmation page holds its pending action in a field until the user answers.
 */
using UnityEngine;
using UnityEngine.UI;
using ZaltaTia.UI;
using Swing;
using UnityEngine.EventSystems;
using InControl;
using ZaltaTia;
using System;

namespace ZaltaTia.Seasons {
	using ButtonField = ZaltaTia.UI.ButtonField;

	public class MenuFormTitle {

		#region Static

		/// <summary>
		/// Looks up the key "menu/" + id in the language database and returns the first line of the
		/// entry. If the entry is not valid, it returns a marker text built from the id, so a
		/// missing key shows on screen instead of failing.
		/// </summary>
		public static string getEntry(string _id) {
			var entry = Manager.data.languageDatabase.getEntry("menu/" + _id);
			if (!entry.isValid) {
				return "<! {0} !>".format(_id);
			}
			return entry.lines[0];
		}

		#endregion

		#region Variables

		public Form form;
		public RectTransform formContainer;

		public bool useDebugSkin;

		[CanBeNull]
		public Text pageTitle;

		public Mask scrollViewMask;
		public Image scrollViewMaskImg;
		
		/// <summary>
		/// Instance id of the last selected object. onMoveImpl compares against it so onElementMove
		/// fires only when the selection actually changes. changePage resets it after each rebuild.
		/// </summary>
		private int lastSelectedObject;

		/// <summary>
		/// Declaration order matters: changePage compares these values with &lt; and &gt;. Moving
		/// to an equal or later page pushes history. Returning to Settings from any later page
		/// saves options. Reordering members changes both behaviours.
		/// </summary>
		private enum Page {
			Root,
			StartGame,
			DeleteSave,
			SkipTo,
			TeleportTo,
			Settings,
			Audio,
			Video,
			Extra,
			ControlsGamepad,
			ControlsKeyboard,
			ConfirmQuit,
		}

		/// <summary>
		/// What goBack restores: the page to return to and the form index that was selected there.
		/// </summary>
		private struct HistoryEntry {
			public readonly Page page;
			public readonly int index;

			public HistoryEntry(Page _page, int _index) {
				this.page = _page;
				this.index = _index;
			}
		}

		/// <summary>
		/// Built once in the constructor, so every addTriggerSounds call gets the same delegate
		/// instance.
		/// </summary>
		private readonly UnityEngine.Events.UnityAction<BaseEventData> onMove;

		/// <summary>
		/// Repeated move events on the same selected object compare equal and fire nothing.
		/// </summary>
		private void onMoveImpl(BaseEventData _baseEvent) {
			var instanceId = _baseEvent.selectedObject.GetInstanceID();
			if (this.lastSelectedObject != instanceId) {
				this.lastSelectedObject = instanceId;
				if (this.onElementMove != null) {
					this.onElementMove();
				}
			}
		}

		private readonly UnityEngine.Events.UnityAction<BaseEventData> onSubmit;

		private void onSubmitImpl(BaseEventData _baseEvent) {
			if (this.onElementSubmit != null) {
				this.onElementSubmit();
			}
		}

		private readonly UnityEngine.Events.UnityAction<BaseEventData> onBack;

		private void onBackImpl(BaseEventData _baseEvent) {
			if (this.onElementBack != null) {
				this.onElementBack();
			}
		}

		public Action onElementMove;

		public Action onElementSubmit;

		public Action onElementBack;

		/// <summary>
		/// Back-navigation stack filled by changePage and drained by goBack.
		/// </summary>
		private readonly System.Collections.Generic.Stack<MenuFormTitle.HistoryEntry> history = new System.Collections.Generic.Stack<MenuFormTitle.HistoryEntry>();

		public BaseMonoBehaviour owner;

		private bool isMainMenu;

		private Page page;
		private ButtonField backButton;

		/// <summary>
		/// Build string computed on first use by buildVersion and reused afterwards.
		/// </summary>
		private string versionNumberCache;

		/// <summary>
		/// Set only while the StartGame page is built. populate clears it before every rebuild.
		/// </summary>
		private Text labelDeleteSave;
		/// <summary>
		/// Zero-based slot chosen for deletion. The DeleteSave title shows it plus one, and it is
		/// reset to -1 once the slot is deleted.
		/// </summary>
		private int deletingSlotIndex;

		/// <summary>
		/// Rebuilt on every Video populate; its active state reflects anyVideoSettingsChanged.
		/// </summary>
		private ButtonField videoApplyButton;

		/// <summary>
		/// Snapshot of the video options as last applied or as found when the page opened. These
		/// are compared with UserOptions to decide whether Apply is shown.
		/// </summary>
		private int videoResolutionWidth;
		private int videoResolutionHeight;
		private bool videoFullscreen;
		private bool videoVsync;
		private bool videoCapFps;

		/// <summary>
		/// Set by confirmQuit and invoked by onConfirmQuit, so one confirmation page can serve both
		/// back-to-title and quit.
		/// </summary>
		private Action confirmQuitAction;

		#endregion

		#region Init

		public MenuFormTitle() {
			this.onMove = new UnityEngine.Events.UnityAction<BaseEventData>(this.onMoveImpl);
			this.onSubmit = new UnityEngine.Events.UnityAction<BaseEventData>(this.onSubmitImpl);
			this.onBack = new UnityEngine.Events.UnityAction<BaseEventData>(this.onBackImpl);
		}

		/// <summary>
		/// Clears history and resets to Root. Root is the lowest Page value, so changePage pushes
		/// an entry here only when the current page is already Root.
		/// </summary>
		public void init(bool _isMainMenu) {
			this.history.Clear();

			this.isMainMenu = _isMainMenu;
			this.changePage(Page.Root);
		}

		#endregion

		#region Public

		public void select() {
			this.form.select();
		}

		/// <summary>
		/// On Root it returns false and leaves history untouched. Otherwise it pops the last entry
		/// and rebuilds that page with its old selection. The popped page is usually lower than the
		/// current one, so this pop does not push a new entry.
		/// </summary>
		public bool goBack() {
			if (this.page == Page.Root) {
				return false;
			}

			var entry = this.history.Pop();
			this.changePage(entry.page, entry.index);

			return true;
		}

		/// <summary>
		/// Opens the confirmation page with quitting as the pending action.
		/// </summary>
		public void goToConfirmQuit() {
			this.confirmQuit(this.doQuitGame);
		}

		#endregion

		/// <summary>
		/// Only StartGame, SkipTo, TeleportTo and Extra have per-frame work. DeleteSave and every
		/// other page do nothing here.
		/// </summary>
		public void update() {
		    switch (this.page) {
				case Page.StartGame:
					this.update_StartGame();
				break;

				case Page.SkipTo:
				case Page.TeleportTo:
					this.updateEntryJump();
				break;

				default:
					switch (this.page) {
						case Page.Extra:
							this.update_Extra();
						break;

						case Page.DeleteSave:
							// nothing
						break;
					}
				break;
			}
		}
		
		private bool teleporting;
		
		/// <summary>
		/// Hides the in-game menu, optionally showing loading, and also hides the title menu when
		/// one exists.
		/// </summary>
		private void hide(bool _showLoading) {			
			Menu.ingame.setVisible(false, _showLoading);
			if (Menu.title) {
				Menu.title.setVisible(false, false);
			}
		}

		/// <summary>
		/// Each showing starts fresh on Root with an empty history.
		/// </summary>
		public void onShow() {
			this.init(this.isMainMenu);
		}

		/// <summary>
		/// Options are saved only if the menu closes while the Audio or Video page is open. Other
		/// pages save when returning to Settings.
		/// </summary>
		public void onHide() {
			if (this.page == Page.Audio || this.page == Page.Video) {
				// save only on audio/video page when leaving
				UserOptions.save();
			}
			this.init(this.isMainMenu);
		}

		/// <summary>
		/// Rebuilds the current page but keeps the selected index. The language setter uses it so
		/// every label is read again in the new language.
		/// </summary>
		private void refresh() {
			var selected = this.form.getSelectedIndex();
			this.populate();
			this.form.sync();
			this.form.select(selected);
		}

		/// <summary>
		/// Order of steps: save check, mask toggles, history push, title, logo, then rebuild and
		/// select. _selectedIndex is -1 unless goBack passes a stored index.
		/// </summary>
		private void changePage(Page _page, int _selectedIndex = -1) {
			if (_page == Page.Settings && this.page > _page) { // leaving a sub-settings page/scene back to root settings
				// save info
				UserOptions.save();
			}
			
			// The mask and its image are turned off only on the two controls pages.
			if (this.scrollViewMask) {
				this.scrollViewMask.enabled = !(_page == Page.ControlsGamepad || _page == Page.ControlsKeyboard);
			}
			if (this.scrollViewMaskImg) {
				this.scrollViewMaskImg.enabled = !(_page == Page.ControlsGamepad || _page == Page.ControlsKeyboard);
			}
			
			// Example: Root to Settings pushes (Root, index) and Settings to Audio pushes
			// (Settings, index). Going back from Audio to Settings pushes nothing because Settings
			// is lower, and the save above runs instead.
			if (this.page <= _page) {
				this.history.Push(new HistoryEntry(this.page, this.form.getSelectedIndex()));
			}
			this.page = _page;
			if (this.pageTitle != null) {
				switch (_page) {
					case Page.Root:
						// On the main menu the Root title is blank; in game it shows the "paused"
						// entry.
						this.pageTitle.text = this.isMainMenu ? "" : getEntry("paused").ToUpperInvariant();
					break;
					case Page.Extra:
						this.pageTitle.text = "";
					break;
					case Page.DeleteSave:
						// The zero-based slot is shown one-based, so deletingSlotIndex 0 appears
						// as 1 in the confirm text.
						this.pageTitle.text = getEntry("deleteSaveConfirm").ToUpperInvariant().format(this.deletingSlotIndex + 1);
					break;
					case Page.SkipTo:
					case Page.TeleportTo:
						this.pageTitle.text = "";
					break;
					case Page.ControlsGamepad:
					case Page.ControlsKeyboard:
						this.pageTitle.text = getEntry("controls").ToUpperInvariant();
					break;
					default:
						// Uses the enum name as the key, so Page.Settings reads "menu/Settings".
						this.pageTitle.text = getEntry(this.page.ToString()).ToUpperInvariant();
					break;
				}
			}
			
			// Only a TitleMenu owner has a logo; it is hidden and the owner's mask image is
			// disabled on the Extra page.
			var titleMenu = this.owner as TitleMenu;
			if (titleMenu) {
				if (titleMenu.logo) {
					titleMenu.logo.gameObject.SetActive(_page != Page.Extra);
				}
				if (titleMenu.scrollViewMaskImg) {
					titleMenu.scrollViewMaskImg.enabled = !(_page == Page.Extra);
				}
			}

			// populate rebuilds the elements, sync is called next, then the selection is set, in
			// that order.
			this.populate();
			this.form.sync();
			this.form.select(_selectedIndex);
			
			// Records whatever is selected after the rebuild, so the first move on the new page is
			// compared against it.
			this.lastSelectedObject = EventSystem.current.currentSelectedGameObject.getInstanceIdOrZero();
		}

		/// <summary>
		/// Wraps the last-used slot's label in a rich-text size tag for the Continue button.
		/// </summary>
		private string getContinueDetails() {
			return "<size=15>({0})</size>".format(this.getSlotLabel(Manager.save.lastUsedSlot));
		}

		/// <summary>
		/// Re-initialises the form, fills it for the current page, then adds a Back button below on
		/// every page except Root, DeleteSave and ConfirmQuit. Those three offer their own No
		/// option instead.
		/// </summary>
		private void populate() {
			this.form.init(this.formContainer, this.useDebugSkin);

			this.labelDeleteSave = null;

			switch (this.page) {
				case Page.StartGame:
					this.populate_StartGame();
				break;

				case Page.DeleteSave:
					this.populate_DeleteSave();
				break;

				case Page.Root:
					if (this.isMainMenu) {
						this.populate_Main();
					} else {
						this.populate_InGame();
					}
				break;

				case Page.SkipTo:
					this.populate_SkipTo();
				break;

				case Page.TeleportTo:
					this.populate_Teleport();
				break;

				case Page.Settings:
					this.populate_Options();
				break;

				case Page.Extra:
					this.populate_Extra();
				break;

				case Page.Audio:
					this.populate_Audio();
				break;

				case Page.Video:
					this.populate_Video();
				break;
				case Page.ControlsGamepad:
					this.populate_ControlsGamepad();
				break;
				case Page.ControlsKeyboard:
					this.populate_ControlsKeyboard();
				break;

				case Page.ConfirmQuit:
					this.populate_ConfirmQuit();
				break;				
			}
			
			switch (this.page) {
				case Page.Root:
				case Page.DeleteSave:
				case Page.ConfirmQuit:
					this.backButton = null;
				break;

				default:
					this.form.addSpace(30f);
					var backButton = this.form.addButton(getEntry("back"), () => this.goBack());
					this.form.addTriggerSounds(backButton, this.onMove, this.onBack);
					this.backButton = backButton;
				break;
			}

			this.versionNumber();
		}

		/// <summary>
		/// Shows the build string only on the Settings page, and only when the owner is a TitleMenu
		/// that has a versionNumber text.
		/// </summary>
		private void versionNumber() {
			var titleMenu = this.owner as TitleMenu;
			if (!titleMenu) {
				return;
			}

			if (!titleMenu.versionNumber) {
				return;
			}

			var visible = this.page == Page.Settings;
			titleMenu.versionNumber.gameObject.SetActive(visible);
			if (visible) {
				titleMenu.versionNumber.horizontalOverflow = HorizontalWrapMode.Overflow;
				titleMenu.versionNumber.text = this.buildVersion();
			}
		}

		private string buildVersion() {
			if (this.versionNumberCache == null || this.versionNumberCache.isNullOrEmpty()) {
				this.versionNumberCache = Manager.data.build.ToString();
			}
			return this.versionNumberCache;
		}

		/// <summary>
		/// Continue appears only when a slot has been used (lastUsedSlot is not -1) and the debug
		/// skin is off. Quick Access needs both cheat flags.
		/// </summary>
		private void populate_Main() {
			if (Manager.save.lastUsedSlot != -1 && !this.useDebugSkin) {
				var button1 = this.form.addButton(getEntry("continue") + "  " + this.getContinueDetails(), this.onContinueGame);
				this.form.addTriggerSounds(button1, this.onMove, this.onSubmit);
			}

			var button2 = this.form.addButton(getEntry("startGame"), this.onStartGame);
			this.form.addTriggerSounds(button2, this.onMove, this.onSubmit);

			var button3 = this.form.addButton(getEntry("settings"), () => this.changePage(Page.Settings));
			this.form.addTriggerSounds(button3, this.onMove, this.onSubmit);

			var button4 = this.form.addButton(getEntry("credits"), this.onCredits);
			this.form.addTriggerSounds(button4, this.onMove, this.onSubmit);

			var button5 = this.form.addButton(getEntry("extra"), () => this.changePage(Page.Extra));
			this.form.addTriggerSounds(button5, this.onMove, this.onSubmit);

			var button6 = this.form.addButton(getEntry("exit"), this.onQuitGame);
			this.form.addTriggerSounds(button6, this.onMove, this.onSubmit);

			if (PlayerController.supportCheat && PlayerController.supportSuperCheat) {
				this.form.addSpace(10f);
				this.form.addLabel("Quick Access");
				var buttonSkipTo = this.form.addButton("skip to", () => this.changePage(Page.SkipTo));
				this.form.addTriggerSounds(buttonSkipTo, this.onMove, this.onSubmit);
			}
		}

		/// <summary>
		/// When exiting is not allowed, back-to-title and exit still appear, greyed out, with an
		/// empty action and no submit callback.
		/// </summary>
		private void populate_InGame() {
			var button4 = this.form.addButton(getEntry("resume"), this.onResumeGame);
			this.form.addTriggerSounds(button4, this.onMove, this.onSubmit);

			var button5 = this.form.addButton(getEntry("settings"), () => this.changePage(Page.Settings));
			this.form.addTriggerSounds(button5, this.onMove, this.onSubmit);

			var button6 = this.form.addButton(getEntry("extra"), () => this.changePage(Page.Extra));
			this.form.addTriggerSounds(button6, this.onMove, this.onSubmit);
			
			if (Manager.main.allowExit) {
				var button7 = this.form.addButton(getEntry("backTitle"), this.onBackToTitle);
				this.form.addTriggerSounds(button7, this.onMove, this.onSubmit);

				var button8 = this.form.addButton(getEntry("exit"), this.onQuitGame);
				this.form.addTriggerSounds(button8, this.onMove, this.onSubmit);
			} else {
				var button7 = this.form.addButton("<color=grey>{0}</color>".format(getEntry("backTitle")), this.emptyAction);
				this.form.addTriggerSounds(button7, this.onMove, null);

				var button8 = this.form.addButton("<color=grey>{0}</color>".format(getEntry("exit")), this.emptyAction);
				this.form.addTriggerSounds(button8, this.onMove, null);
			}

			if (PlayerController.supportCheat && PlayerController.supportSuperCheat) {
				this.form.addSpace(10f);
				this.form.addLabel("Quick Access");
				var buttonTeleportTo = this.form.addButton("teleport to", () => this.changePage(Page.TeleportTo));
				this.form.addTriggerSounds(buttonTeleportTo, this.onMove, this.onSubmit);
			}
		}

		/// <summary>
		/// Refreshes saves first so the labels show current data. It adds one button per slot, then
		/// the delete hint label that update_StartGame shows or hides.
		/// </summary>
		private void populate_StartGame() {
			Manager.save.refresh();

			for (int i = 0; i < Manager.save.slots.Length; i++) {
				var label = this.getSlotLabel(i);
				
				// Each lambda must use its own copy, not the loop counter.
				var slotIndex = i; // needed to capture copy value, as lambda will capture reference
				var savefileButton = this.form.addButton(label, () => this.startGame(slotIndex));
				this.form.addTriggerSounds(savefileButton, this.onMove, this.onSubmit);				
			}

			labelDeleteSave = this.form.addLabel(
				getEntry("deleteSaveInstruction")
			);
		}

		/// <summary>
		/// Example: index 0 with completion 0.456 gives the slot entry for 1, then "45%", the last
		/// write time in the current UI culture, and the region name. A missing save gets the
		/// empty-slot entry instead.
		/// </summary>
		private string getSlotLabel(int _index) {
			System.Globalization.CultureInfo f = System.Threading.Thread.CurrentThread.CurrentUICulture;
			var save = Manager.save.slots[_index];
			save.refreshInfo();
			var label = "{0} - ".format(getEntry("saveSlot").format(_index+1));
			if (save.exists) {
				label	+= "{0}% - {1} - {2}".format(
							Mathf.FloorToInt(save.completion * 100f),
							save.lastWriteTime.ToString(f),
							save.lastRegionLocalizedName
						);
			} else {
				label += getEntry("emptySaveSlot");
			}
			return label;
		}

		/// <summary>
		/// Left and right move the selection by five entries at a time through the long SkipTo and
		/// TeleportTo lists.
		/// </summary>
		private void updateEntryJump() {
			if (InputManager.inMenuActions.twoAxisAction.Right.WasPressed) {
				this.form.selectJump(5);
			}
			if (InputManager.inMenuActions.twoAxisAction.Left.WasPressed) {
				this.form.selectJump(-5);
			}
		}

		/// <summary>
		/// Left or right steps the extra display to the next or previous entry, with true meaning
		/// right.
		/// </summary>
		private void update_Extra() {
			var pLeft = InputManager.inMenuActions.left.WasPressed;
			var pRight = InputManager.inMenuActions.right.WasPressed;
			if (pLeft || pRight) {
				var display = this.form.getField<ExtraDisplayField>();
				if (display) {
					display.next(pRight);
				}
			}
		}

		/// <summary>
		/// Delete works only when the selected index falls inside the slot range, which excludes
		/// the Back button after the slots, and that slot exists. The hint label follows the same
		/// test each frame.
		/// </summary>
		private void update_StartGame() {
			var slotSelected = this.form.getSelectedIndex();

			var canDelete = 0 <= slotSelected && slotSelected < Manager.save.slots.Length && Manager.save.slots[slotSelected].exists;
			this.labelDeleteSave.enabled = canDelete;

			if (canDelete && InputManager.inMenuActions.deleteSave.WasPressed) {
				this.deletingSlotIndex = slotSelected;
				this.changePage(Page.DeleteSave);
				if (this.onElementSubmit != null) {
					this.onElementSubmit();
				}
			}
		}

		private void populate_DeleteSave() {
			var button4 = this.form.addButton(getEntry("no"), () => this.goBack());
			this.form.addTriggerSounds(button4, this.onMove, this.onBack);

			var button5 = this.form.addButton(getEntry("yes"), this.onDeleteSave);
			this.form.addTriggerSounds(button5, this.onMove, this.onSubmit);
		}

		/// <summary>
		/// DeleteSave was reached from StartGame, which is a lower page, so StartGame is on the
		/// stack. goBack rebuilds it and the slot labels show the deletion.
		/// </summary>
		private void onDeleteSave() {
			Manager.save.delete(this.deletingSlotIndex);
			this.deletingSlotIndex = -1;
			this.goBack();
		}
		
		/// <summary>
		/// The main menu shows the highest unlocked count across saves, while in game it uses the
		/// current save's count. The 200 spacer follows the display.
		/// </summary>
		private void populate_Extra() {
			var display = this.form.addExtraDisplay();
			if (display) {
				if (this.isMainMenu) {
					display.init(Manager.save.getUnlockedFlowerCountMax());
				} else {
					display.init(GameSave.current.worldArchive.unlockedFlowerCount);
				}
			}
			this.form.addSpace(200f);
		}

		private void populate_Options() {
			Component button1 = this.form.addButton(getEntry("audio"), () => this.changePage(Page.Audio));
			this.form.addTriggerSounds(button1, this.onMove, this.onSubmit);

			Component button2 = this.form.addButton(getEntry("video"), () => this.changePage(Page.Video));
			this.form.addTriggerSounds(button2, this.onMove, this.onSubmit);

			// The controls page is picked from the device of the last validate input: a device
			// binding means gamepad, anything else means keyboard.
			Component button3 = this.form.addButton(getEntry("controls"), () => this.changePage(
				this.validateWithGamepad ? Page.ControlsGamepad : Page.ControlsKeyboard
			));
			this.form.addTriggerSounds(button3, this.onMove, this.onSubmit);
		}

		private bool validateWithGamepad {
			get {
				var method = InputManager.inMenuActions.validate.LastInputType;
				return method == BindingSourceType.UnknownDeviceBindingSource || method == BindingSourceType.DeviceBindingSource;
			}
		}

		/// <summary>
		/// Indices 0 to n-1, parallel to getLanguagesLabels, so the stored option is the database
		/// index.
		/// </summary>
		private int[] getLanguagesValues() {
			var length = Manager.data.languagesDatabases.Length;
			var values = new int[length];
			for (int i = 0; i < length; i++) {
				values[i] = i;
			}
			return values;
		}

		private string[] getLanguagesLabels() {
			var length = Manager.data.languagesDatabases.Length;
			var labels = new string[length];
			for (int i = 0; i < length; i++) {
				labels[i] = getEntry(Manager.data.languagesDatabases[i].name);
			}
			return labels;
		}

		private int[] getVoicesValues() {
			var length = Manager.data.voicesDatabases.Length;
			var values = new int[length];
			for (int i = 0; i < length; i++) {
				values[i] = i;
			}
			return values;
		}

		private string[] getVoicesLabels() {
			var length = Manager.data.voicesDatabases.Length;
			var labels = new string[length];
			for (int i = 0; i < length; i++) {
				labels[i] = getEntry(Manager.data.voicesDatabases[i].name);
			}
			return labels;
		}

		private void populate_Audio() {
			// Besides storing the volume, every change also calls the title menu's onElementMove
			// when the owner is a TitleMenu.
			Component element1 = this.form.addPercentSliderField(getEntry("volume"), () => UserOptions.generalVolume, (float _value) => {
				UserOptions.generalVolume = _value;
				var titleMenu = this.owner as TitleMenu;
				if (titleMenu) {
					titleMenu.onElementMove();
				}
			});
			this.form.addTriggerSounds(element1, this.onMove, this.onSubmit);
			this.form.addTriggerSounds(element1, this.onMove, this.onSubmit);

			// A language change rebuilds the whole page so all labels switch at once.
			Component element2 = this.form.addEnumField(getEntry("language"), () => UserOptions.language, (int value) => {
				UserOptions.language = value;
				this.refresh();
			}, this.getLanguagesValues(), this.getLanguagesLabels());
			this.form.addTriggerSounds(element2, this.onMove, this.onSubmit);
			
			Component element3 = this.form.addToggleField(getEntry("subtitles"), () => UserOptions.subtitles, (bool value) => {
				UserOptions.subtitles = value;
			});
			this.form.addTriggerSounds(element3, this.onMove, this.onSubmit);

			
			// The voice choice is passed to the title menu's onLanguageChanged when the owner is a
			// TitleMenu.
			Component element4 = this.form.addEnumField(getEntry("voice"), () => UserOptions.voicesLanguage, (int _languageId) => {
				UserOptions.voicesLanguage = _languageId;
				var titleMenu = this.owner as TitleMenu;
				if (titleMenu) {
					titleMenu.onLanguageChanged(_languageId);
				}
			}, this.getVoicesValues(), this.getVoicesLabels());
			this.form.addTriggerSounds(element4, this.onMove, this.onSubmit);
		}
		
		/// <summary>
		/// The resolution getter returns the index of the first screen resolution matching the
		/// stored width and height, or 0 if none match. An index that fails in the setter falls
		/// back to the current screen resolution. Each setter only stores the option and updates
		/// Apply's visibility; nothing is applied until Apply is pressed.
		/// </summary>
		private void populate_Video() {
			Component element1 = this.form.addEnumField(getEntry("resolution"), () => {
				foreach (var res in Screen.resolutions) {
					if (UserOptions.resolutionWidth == res.width && UserOptions.resolutionHeight == res.height) {
						return Array.IndexOf(Screen.resolutions, res);
					}
				}
				return 0;
			}, (int _value) => {
				try {
					var res = Screen.resolutions[_value];
					UserOptions.resolutionWidth = res.width;
					UserOptions.resolutionHeight = res.height;
				} catch {
					var resCurrent = Screen.currentResolution;
					UserOptions.resolutionWidth = resCurrent.width;
					UserOptions.resolutionHeight = resCurrent.height;
				}
				this.refreshVideoSettingApplyButtonVisibility();
			}, this.getResolutionsValues(), this.getResolutionsLabels());
			this.form.addTriggerSounds(element1, this.onMove, this.onSubmit);

			Component element2 = this.form.addToggleField(getEntry("fullScreen"), () => UserOptions.fullscreen, (bool _value) => {
				UserOptions.fullscreen = _value;
				this.refreshVideoSettingApplyButtonVisibility();
			});
			this.form.addTriggerSounds(element2, this.onMove, this.onSubmit);

			Component element3 = this.form.addToggleField("Vsync", () => UserOptions.vsync, (bool _value) => {
				UserOptions.vsync = _value;
				this.refreshVideoSettingApplyButtonVisibility();
			});
			this.form.addTriggerSounds(element3, this.onMove, this.onSubmit);

			Component element4 = this.form.addToggleField("Cap FPS", () => UserOptions.capFps, (bool _value) => {
				UserOptions.capFps = _value;
				this.refreshVideoSettingApplyButtonVisibility();
			});
			this.form.addTriggerSounds(element4, this.onMove, this.onSubmit);

			this.videoApplyButton = this.form.addButton(getEntry("apply"), this.applyVideoSettings);
			this.form.addTriggerSounds(this.videoApplyButton, this.onMove, this.onSubmit);
			// Forcing takes a snapshot first, so Apply starts hidden when the page opens.
			this.refreshVideoSettingApplyButtonVisibility(true);
		}

		/// <summary>
		/// With _forceHide it snapshots the current options first, so the comparison below comes
		/// out false.
		/// </summary>
		private void refreshVideoSettingApplyButtonVisibility(bool _forceHide = false) {
			if (_forceHide) {
				initLastApplyVideoSetting();
			}
			this.videoApplyButton.gameObject.SetActive(this.anyVideoSettingsChanged);
		}
		private void initLastApplyVideoSetting() {
			this.videoResolutionWidth = UserOptions.resolutionWidth;
			this.videoResolutionHeight = UserOptions.resolutionHeight;
			this.videoFullscreen = UserOptions.fullscreen;
			this.videoVsync = UserOptions.vsync;
			this.videoCapFps = UserOptions.capFps;
		}
		/// <summary>
		/// Example: snapshot 1920x1080, user picks 1280x720, so this is true and Apply shows.
		/// Picking 1920x1080 again turns it false and Apply hides.
		/// </summary>
		private bool anyVideoSettingsChanged {
			get {
				return 
					this.videoResolutionWidth != UserOptions.resolutionWidth ||
					this.videoResolutionHeight != UserOptions.resolutionHeight ||
					this.videoFullscreen != UserOptions.fullscreen ||
					this.videoVsync != UserOptions.vsync ||
					this.videoCapFps != UserOptions.capFps
				;
			}
		}
		/// <summary>
		/// Apply is about to be deactivated, so selection moves to Back before the new screen
		/// settings are applied.
		/// </summary>
		private void applyVideoSettings() {
			this.initLastApplyVideoSetting();
			this.refreshVideoSettingApplyButtonVisibility(true);
			if (this.backButton) {
				this.form.select(this.backButton.gameObject);
			}
			UserOptions.applyScreenSettings();
		}

		/// <summary>
		/// Indices parallel to getResolutionsLabels and Screen.resolutions.
		/// </summary>
		private int[] getResolutionsValues() {
			var length = Screen.resolutions.Length;
			var values = new int[length];
			for (int i = 0; i < length; i++) {
				values[i] = i;
			}
			return values;
		}

		/// <summary>
		/// Labels read as width "x" height, for example "1920x1080".
		/// </summary>
		private string[] getResolutionsLabels() {
			var length = Screen.resolutions.Length;
			var labels = new string[length];
			for (int i = 0; i < length; i++) {
				labels[i] = Screen.resolutions[i].width + "x" + Screen.resolutions[i].height;
			}
			return labels;
		}

		private void populate_ControlsGamepad() {
			Component element2 = this.form.addToggleField(getEntry("vibrations"), () => UserOptions.vibrations, (bool value) => {
				UserOptions.vibrations = value;
			});
			this.form.addTriggerSounds(element2, this.onMove, this.onSubmit);

			this.form.addControlDisplay(
				getEntry("move"),
				getEntry("selectSeason"),
				getEntry("yap"),
				getEntry("jump")
			);
		}

		private void populate_ControlsKeyboard() {
			this.form.addControlKeyboardDisplay(
				getEntry("move"),
				getEntry("selectSeason"),
				getEntry("yap"),
				getEntry("jump")
			);
		}

		#region Common Actions
		
		/// <summary>
		/// Hiding is put off until the end of the frame.
		/// </summary>
		private void onResumeGame() {
			Wait.delayEndOfFrame(Manager.main, () => this.hide(false));
		}
	
		private void emptyAction() {
			// does nothing
		}
		#endregion

		private void onBackToTitle() {
			this.confirmQuit(this.doBackToTitle);
		}
	
		private void doBackToTitle() {
			this.hide(false);
			Manager.main.goToMainMenu(true);
		}

		/// <summary>
		/// On the main menu quitting is immediate; in game it goes through the confirmation page.
		/// </summary>
		private void onQuitGame() {
			if (this.isMainMenu) {
				this.doQuitGame();
			} else {
				this.confirmQuit(this.doQuitGame);
			}
		}

		private void doQuitGame() {
			TitleMenu.doQuit();
		}

		/// <summary>
		/// The action is stored before the page change; ConfirmQuit sits after every other page, so
		/// it always pushes history and No can go back.
		/// </summary>
		private void confirmQuit(Action _onConfirm) {
			this.confirmQuitAction = _onConfirm;
			this.changePage(Page.ConfirmQuit);
		}

		private void populate_ConfirmQuit() {
			var button4 = this.form.addButton(getEntry("no"), this.onCancelQuit);
			this.form.addTriggerSounds(button4, this.onMove, this.onBack);

			var button5 = this.form.addButton(getEntry("yes"), this.onConfirmQuit);
			this.form.addTriggerSounds(button5, this.onMove, this.onSubmit);
		}

		private void onCancelQuit() {
			this.goBack();
		}
		
		/// <summary>
		/// In game, when a slot is in use, the current save is written before the pending action
		/// runs.
		/// </summary>
		private void onConfirmQuit() {
			if (!this.isMainMenu) {
				if (Manager.save.lastUsedSlot != -1) {
					GameSave.current.saveToStorage(false);
				}
			}
			this.confirmQuitAction();
		}
		
		private void onContinueGame() {
			this.startGame(Manager.save.lastUsedSlot);
		}

		/// <summary>
		/// With no slot used yet it starts slot 0 directly; otherwise it opens the slot list.
		/// </summary>
		private void onStartGame() {
			if (Manager.save.lastUsedSlot == -1) {
				this.startGame(0);
			} else {
				this.changePage(Page.StartGame);
			}
		}

		/// <summary>
		/// Ignored while a teleport is running or when the owner is not a TitleMenu.
		/// </summary>
		private void onTeleport(RegionId _regionId) {
			if (this.teleporting) {
				return;
			}
			var titleMenu = this.owner as TitleMenu;
			if (!titleMenu) {
				return;
			}
			this.owner.StartCoroutine(this.teleportCoroutine(_regionId, titleMenu));
		}
		
		/// <summary>
		/// Sets the flag, hides the menu, blocks both input kinds, saves, fades out, shows loading,
		/// streams the region, places the player at its start position, then undoes each step in
		/// reverse. Every begin call has a matching end call before the flag is cleared.
		/// </summary>
		private System.Collections.IEnumerator teleportCoroutine(RegionId _regionId, TitleMenu _menu) {
			this.teleporting = true;
			_menu.toggleVisibility();
			InputManager.beginDisableInGameInput();
			InputManager.beginDisableInMenuInput();
			GameSave.current.saveToStorage(false);
			yield return Manager.ui.fade.fadeOut(1f);

			// streaming
			Manager.ui.loadingScreen.show(true);

			var player = Manager.main.player;
			player.setInactive();

			yield return Manager.streaming.transitionToRegionKeep(_regionId, RegionId.None);

			// player position
			player.teleportTo(Manager.world[_regionId].startPosition(), null, true);

			Manager.ui.loadingScreen.hide();
			yield return Manager.ui.fade.fadeIn(1f);
			InputManager.endDisableInGameInput();
			InputManager.endDisableInMenuInput();
			this.teleporting = false;
		}

		private void onCredits() {
			var titleMenu = this.owner as TitleMenu;
			if (!titleMenu) {
				return;
			}
			this.owner.StartCoroutine(this.creditsCoroutine(titleMenu));
		}

		/// <summary>
		/// Waits one frame at a time while the cutscene plays. creditsEnd still runs when there is
		/// no cutscene.
		/// </summary>
		private System.Collections.IEnumerator creditsCoroutine(TitleMenu _menu) {
			_menu.creditsBegin();
			var credits = _menu.creditsCutscene;

			if (credits != null) {
				_menu.creditsCutscene.play();
				while (credits.isPlaying) {
					yield return Wait.forNextFrame;
				}
			}

			_menu.creditsEnd();
		}

		/// <summary>
		/// Unless the intro is requested, the intro quest is marked complete, then the given save
		/// starts in slot index 2.
		/// </summary>
		private void skipTo(GameSave _save, bool _playIntro = false) {
			if (!_playIntro) {
				_save.setCompleted(Quest.CutsceneIntro);
			}
			this.startGame(2, _save);
		}

		/// <summary>
		/// The menu is hidden with loading first. A provided save replaces loading from the slot,
		/// and the slot is still marked active before the game starts.
		/// </summary>
		private void startGame(int _slotIndex, GameSave _save = null) {
			this.hide(true);
			GameSave.current = _save ?? Manager.save.load(_slotIndex);
			Manager.save.setActiveSlot(_slotIndex);
			Manager.main.startGame();
		}

		/// <summary>
		/// Adds one label and one button per skip in each group. skip is declared inside the loop,
		/// so each button copies its own save when clicked.
		/// </summary>
		private void populate_SkipTo() {
			foreach(var group in Manager.data.progressSkipTable.groups) {
				this.form.addLabel(group.path);
				for(int i = 0; i < group.skips.Length; i++) {
					var skip = group.skips[i];
					this.form.addButton(skip.name, () => this.skipTo(GameSave.createCopy(skip.save)));
				}
				this.form.addSpace(10f);
			}
		}
		
		/// <summary>
		/// Steps through the RegionId values from A1 to CE inclusive. id is copied per iteration
		/// because the for variable is shared by every lambda.
		/// </summary>
		private void populate_Teleport() {
			this.form.addLabel("Keepin current progress while teleporting to:");
			for(var regionId = RegionId.A1; regionId <= RegionId.CE; regionId += 1) {
				var id = regionId;
				this.form.addButton(WorldExt.label(regionId), () => this.onTeleport(id));
			}
		}
	}
}
