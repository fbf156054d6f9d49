/*
 * Grants powers once: the first Enter marks both archive flags and sends a GrantPowerEvent with
 * the configured mode and mask to the activator.
 */
using Swing;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public class GrantPowerEvent : EventData
    {
        public GrantPowerMode mode;
        public PlayerController.PowerMask powerMask;
    }


    public abstract class PlayerGrantPowerOnTrigger : BaseMonoBehaviour, IEventListener<TriggerData>, IArchiveClient
    {
        private class Archive : FullArchive<bool, bool>
        {
        }

        public GrantPowerMode mode;
        public PlayerController.PowerMask powerMask;
        private readonly Archive archive = new Archive();

        BaseArchive IArchiveClient.archive { get { return archive; } }

        void IEventListener<TriggerData>.onEvent(TriggerData _event)
        {
            if (_event.state != TriggerData.State.Enter) {
                return;
            }
            // Either flag being set means the grant already happened, so later entries are
            // ignored.
            if (archive.session || archive.persistent) {
                return;
            }
            archive.session = true;
            archive.persistent = true;
            var ev = new GrantPowerEvent();
            ev.sender = this;
            ev.mode = mode;
            ev.powerMask = powerMask;
            _event.activator.sendEvent(ev, false, false);
        }
    }
}
