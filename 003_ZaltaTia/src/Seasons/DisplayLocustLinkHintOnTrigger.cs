/*
 * Shows a locust-link hint on trigger enter and hides it on exit. This happens only once the
 * player has the Spirit power and stops once branch D of the BranchWind quest is completed. The
 * hint is hidden at Start.
 */
using Swing;

namespace ZaltaTia.Seasons
{
	public abstract class DisplayLocustLinkHintOnTrigger
	: BaseMonoBehaviour, IEventListener<TriggerData>
	{
		public LocustLinkSymbol hint;
		
		protected override void Start() {
			base.dummy_Start();
			hint.setVisible( false, true );
		}
		
		void IEventListener<TriggerData>.onEvent( TriggerData _event ) {
			if( !Manager.main.player.hasPower( PlayerController.Power.Spirit ) ) { return; }
			if( GameSave.current.isCompleted( Quest.BranchWind, BranchId.D ) ) { return; }
			switch( _event.state ) {
				case TriggerData.State.Enter:
					hint.setVisible( true );
					break;
				case TriggerData.State.Exit:
					hint.setVisible( false );
					break;
			}
		}
	}
}
