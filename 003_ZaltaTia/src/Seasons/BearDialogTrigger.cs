using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Plays the next of the bear's dialogs each time it is triggered; the save counts the dialogs
	/// already played, so each one is heard once. postDialog is left for the caller to play after.
	/// </summary>
	public abstract class BearDialogTrigger : BaseMonoBehaviour
	{
		[Tooltip("Counts on BearDialogPortalToHub instead of BearDialog")]
		public bool portalToHub;
		public Dialog[] dialogs = new Dialog[0];
		public Dialog postDialog;

		bool playing;

		public bool isPlaying { get { return playing && Manager.audio.dialog.isPlaying; } }

		int count
		{
			get { return portalToHub ? GameSave.current.bearDialogPortalToHubCount : GameSave.current.bearDialogCount; }
			set
			{
				if (portalToHub)
					GameSave.current.bearDialogPortalToHubCount = value;
				else
					GameSave.current.bearDialogCount = value;
			}
		}

		/// <summary>
		/// Returns false once every dialog has been played.
		/// </summary>
		public bool trigger()
		{
			int index = count;
			if (index >= dialogs.Length || !dialogs[index])
				return false;

			Manager.audio.dialog.play(dialogs[index], false, false, true, false);
			count = index + 1;
			playing = true;
			return true;
		}
	}
}
