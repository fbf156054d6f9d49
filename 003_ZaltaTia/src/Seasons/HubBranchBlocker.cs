/*
 * Blocks a hub branch with growing ribbons, whose state Start restores from the save: with part
 * one complete the branch stays open, with its branch quest completed it shows as blocked, and
 * otherwise it waits for its trigger. Each state change sets the trigger, colliders, invisible
 * collision and compost together, and sets the ribbon length through cursorMove. When the player
 * enters the trigger while the branch's season spirit is in its tutorial state, blockSequence
 * takes player control and grows the ribbons over five seconds. It then fades, switches to
 * Blocking, plays the season's fragment-wait cutscene if one is found and hands control back.
 */
using UnityEngine;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
	using Ribbon = Swing.Geometry.Ribbon;

	public abstract class HubBranchBlocker : BaseMonoBehaviour , IEventListener<TriggerData>
	{
		enum State
		{
			Invalid,
			WaitBlocking,
			Growing,
			Blocking,
			NotBlocking
		}

		[System.Serializable]
		public struct Blocker
		{
			public Ribbon ribbon;
			public RibbonCollider collider;
			public Transform tip;

			internal void colliderEnabled( bool _enable )
			{
				// Blockers without a collider are skipped.
				if( !collider )
					return;

				collider.enabled = _enable;
			}
		}

		[Tooltip("the branch that this blocker is associated to")]
		public BranchId branchId;

		public FeedbackPlayer feedbackPlayer;
		public HubBlockerFeedbackBank bank;

		State state = State.Invalid;

		#region ld

		[Header("LD")]
		public Trigger trigger;
		public CarpetCollider invisibleCollision;
		public BoxCameraSubject subject;

		public SpiritEaterCompost compost;

		public Blocker mainBlocker;

		public Blocker[] extraBlockers;

		#endregion

		#region state

		void goToState( State _state , bool _instant = false )
		{
			// A request for the current state is ignored; since state starts Invalid, the first
			// call from Start always applies.
			if( state == _state )
				return;

			state = _state;

			switch( state )
			{
				case State.Invalid : break;

				case State.WaitBlocking : 
				{
					triggerEnabled( true );
					colliderEnabled( false );
					invisibleCollisionEnabled( false );
					compostEnabled( false , _instant );
					cursorMove = 0;
					
					break;
				}
				case State.Growing : 
				{
					invisibleCollisionEnabled( true );
					triggerEnabled( false );
					// Growing turns on the invisible collision while the ribbons extend; Blocking
					// swaps it for the real colliders.
					compostEnabled( true , _instant );
					
					break;
				}
				case State.Blocking : 
				{
					triggerEnabled( false );
					colliderEnabled( true );
					invisibleCollisionEnabled( false );
					// Compost is forced on instantly here, whatever _instant says.
					compostEnabled( true , true );

					cursorMove = 1;
					break;
				}
				case State.NotBlocking : 
				{
					triggerEnabled( false );
					colliderEnabled( false );
					invisibleCollisionEnabled( false );
					compostEnabled( false , _instant );
					cursorMove = 0;
					
					break;
				}
			}
		}

		void triggerEnabled( bool _enable )
		{
			if( !trigger )
				return;

			trigger.gameObject.SetActive( _enable );
		}

		void colliderEnabled( bool _enable )
		{
			mainBlocker.colliderEnabled( _enable );

			if( !extraBlockers.isNullOrEmpty() )
			{
				foreach( Blocker blocker in extraBlockers )
					blocker.colliderEnabled( _enable );
			}
		}
		
		void invisibleCollisionEnabled( bool _enable )
		{
			if( !invisibleCollision )
				return;

			invisibleCollision.enabled = _enable;
		}

		void subjectEnabled( bool _enable , float _duration )
		{
			if( !subject )
				return;

			if( _enable )
				Manager.camera.register( subject , true , _duration );
			else
				Manager.camera.unregister( subject , _duration );
		}

		void compostEnabled( bool _enable , bool _instant )
		{
			if( !compost )
				return;

			if( _instant )
			{
				compost.enabledInstant( _enable );
			}
			else
			{
				// Animated enabling follows the main ribbon's growth when both ribbon and tip are
				// set; otherwise it switches instantly.
				if( mainBlocker.ribbon && mainBlocker.tip )
					compost.autoEnableOnExpand( mainBlocker.ribbon, mainBlocker.tip );
				else
					compost.enabledInstant( _enable );
			}
		}

		#endregion


		#region engine

		protected override void Start()
		{
			base.Start();

			if( GameSave.current.part1Complete )
			{
				goToState( State.NotBlocking , true );
				return;
			}

			//already poped
			if( GameSave.current.isCompleted( Quest.BranchSeason , branchId ) )
				goToState( State.Blocking , true );
			else
			{
				goToState( State.WaitBlocking , true );

				//the the owner of the trigger to trigger message that will come back to us
				if( trigger )
					trigger.sendMessageRoot = gameObject;
			}
		}

		#endregion

		float cursorMove
		{
			get
			{
				return mainBlocker.ribbon.lengthCursor;
			}
			set
			{
				// Remaps 0..1 to 0.01..1, so a fully retracted ribbon keeps a small length; e.g. 0
				// gives 0.01 and 0.5 gives 0.505. The getter returns this remapped value.
				value = Mathf.Lerp( 0.01f , 1 , value );

				// Previous length, compared below to pick the expand or the retract sound.
				float delta = mainBlocker.ribbon.lengthCursor;
				
				mainBlocker.ribbon.lengthCursor = value;

				if( !extraBlockers.isNullOrEmpty() )
				{
					foreach( Blocker blocker in extraBlockers )
						blocker.ribbon.lengthCursor = value;
				}

				//feedback
				if( value >= 0.99f || value <= 0.02f )
				{
					// Near either end the loops stop; e.g. the 0.01 set by WaitBlocking or
					// NotBlocking stops them.
					feedbackPlayer.stop( bank.expandLoop , false );
					feedbackPlayer.stop( bank.retractLoop , false );
				}
				else
					feedbackPlayer.play( value > delta ? bank.expandLoop : bank.retractLoop );
			}
		}

		#region CS

		public void CS_stateBlocking()
		{
			if( !Application.isPlaying )
				return;

			goToState( State.Blocking , false );
		}

		public void CS_stateNotBlocking()
		{
			if( !Application.isPlaying )
				return;

			goToState( State.NotBlocking , false );
		}

		public float CS_cursorMove
		{
			get
			{
				return cursorMove;
			}
			set
			{
				cursorMove = value;
			}
		}

		#endregion

		#region activation

		void IEventListener<TriggerData>.onEvent( TriggerData _event )
		{
			// Once blockSequence moves to Growing, further trigger entries are ignored.
			if( state != State.WaitBlocking )
				return;

			if( _event.state != TriggerData.State.Enter )
				return;

			//is spirit ok
			SpiritController spirit = SeasonsSpirit.getSeasonSpirit( branchId );

			if( !spirit || !spirit.isInTutorialState )
				return;

			StartCoroutine( blockSequence() );
		}

		System.Collections.IEnumerator blockSequence()
		{
			PlayerController player = Manager.main.player;

			//order the player to stop controls
			player.ai.beginControl( PlayerAI.Mode.WaitWithLimitedControls );

			//go to growing state
			goToState( State.Growing , false );

			//order the spirit to go to its hub position
			SpiritController spirit = SeasonsSpirit.getSeasonSpirit( branchId );

			if( spirit )
				spirit.interruptTutorialMove();

			//camera focus
			subjectEnabled( true , 3 );

			// Waits as long as the camera focus duration before the ribbons start growing.
			yield return Wait.forSeconds( 3 );

			//expand it
			float time = 0;
			float delay = 5;

			while( time < delay )
			{
				time += Time.deltaTime;
			
				// Eases the elapsed time over five seconds into a weight for the ribbon length.
				float weight = MathfExt.smooth( time / delay );

				cursorMove = weight;

				yield return Wait.forNextFrame;
			}

			//fade transition
			Manager.ui.fade.fadeOut();

			yield return Wait.forSeconds( 1 );

			//final setup
			invisibleCollisionEnabled( false );
			subjectEnabled( false , 3 );
			// The real colliders replace the invisible collision before the screen fades back in.
			goToState( State.Blocking , false );

			//wait for cutscne dialog
			ICutscene fragmentWaitCutscene = CutsceneManager.getCutscene( getFramgmentWaitInHubCutsceneId() );

			if( fragmentWaitCutscene != null )
			{
				fragmentWaitCutscene.play();

				while( fragmentWaitCutscene.isPlaying )
					yield return Wait.forNextFrame;
			}

			Manager.ui.fade.fadeIn();

			player.ai.endControl();
		}

		CutsceneId getFramgmentWaitInHubCutsceneId()
		{
			Season season = branchId.associatedSeason();

			switch( season )
			{
				case Season.Winter : return CutsceneId.WinterFragmentWaitInHub;
				case Season.Autumn : return CutsceneId.AutumnFragmentWaitInHub;
				case Season.Spring : return CutsceneId.SpringFragmentWaitInHub;
				case Season.Summer : return CutsceneId.SummerFragmentWaitInHub;
			}

			// Seasons not listed give Invalid, and a cutscene that is not found is skipped in
			// blockSequence.
			return CutsceneId.Invalid;
		}
		
		#endregion
	}
}
