/*
 * When a trigger event arrives while the configured dialog is playing, advances that dialog by one
 * step. It does this at most once per session, and a session-only archive keeps the flag. The flag
 * is set only after the playing check passes, so triggers while the dialog is not playing do not
 * use up the single step.
 */
using UnityEngine;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	public abstract class NextDialogItemOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>, IArchiveClient
	{
		[Asset]
		public Dialog dialog;
		
		private class Archive : SessionArchive<bool> {}
		private readonly Archive archive = new Archive();
		BaseArchive IArchiveClient.archive { get { return archive; } }
		
		void IEventListener<TriggerData>.onEvent(TriggerData _data) {
			if(!Manager.audio.dialog.isDialogPlaying(this.dialog))
				return;
			
			if(this.archive.session)
				return;
			this.archive.session = true;
				
			Manager.audio.dialog.triggerNextStep();
		}
	}
}
