/*
 * Drives a guardian through hidden, revealed and merged states. Start picks the first state from
 * quest progress, and each state change turns objects on or off and fires animator triggers. The
 * player merges with the guardian through the twist interface: startTwist resets a counter and
 * focuses the camera, three release steps end the twist, and endTwist runs the merge cutscene.
 * After the merge the quest is marked complete. A credits coroutine then waits for background
 * music to stop, plays the credits cutscene and returns to the main menu.
 */
using System.Collections;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class FoxGuardian : BaseMonoBehaviour, ITwistReleasable
	{
		enum State
		{
			Invalid,
			NotRevealed,
			Revealed,
			MergedWithSpirit
		}

		[System.Serializable]
		public struct AnimParam
		{
			public Animator animator;

			public static int revealInstantTrigger = Animator.StringToHash( "reveal instant" );
			public static int mergeInstantTrigger = Animator.StringToHash( "merge instant" );
			public static int mergeTrigger = Animator.StringToHash( "merge" );
		}

		[Interface( typeof( ICutscene ) )]
		[Tooltip( "The cutscene that will play when the guardian is merged with the spirit" )]
		[SerializeField] MonoBehaviour m_mergeCutscene;
		
		[SerializeField]
		[Interface( typeof( ICutscene ) )]
		[Tooltip( "The cutscene that will display the credits" )]
		MonoBehaviour m_creditsCutscene;

		[Tooltip( "to have the hand on the camera while merging" )]
		public BoxCameraSubject subject;

		public BaseSensor mergeTrigger;
		public CutsceneCamera mergedCamera;
		public CutsceneSeasonChangeHelper seasonChangeHelper;
		
		[Flatten( false )]
		public AnimParam animParam;

		/// <summary>
		/// Starts at Invalid so Start can tell whether show or hide already set a state before it
		/// ran; Start only picks an initial state while this is still Invalid.
		/// </summary>
		State state = State.Invalid;
		/// <summary>
		/// Counts release steps within one twist; startTwist resets it and shouldEndTwist reads it.
		/// </summary>
		int activationCount;

		public ICutscene mergeCutscene => ( ICutscene )m_mergeCutscene;
		public ICutscene creditsCutscene => ( ICutscene )m_creditsCutscene;

		#region engine

		protected override void Start()
		{
			base.Start();

			//force the z to zero to be sure that it will be detected by the player
			mergeTrigger.gameObject.transform.positionZ( 0 );

			if( state != State.Invalid )
				return;

			//initial state
			if( GameSave.current.isCompleted( Quest.FoxGuardian ) || GameSave.current.isCompleted( Quest.Part1Ritual ) )
				goToState( State.Revealed , true );
			else
				goToState( State.NotRevealed , true );
		}

		void goToState( State _state , bool _instant = false )
		{
			// A request for the current state is ignored, so it neither replays triggers nor
			// starts the credits a second time.
			if( _state == state )
				return;

			state = _state;

			switch( state )
			{
				case State.Invalid : break;

				case State.NotRevealed : onEnterNotRevealed(); return;
				case State.Revealed: onEnterRevealed(); return;

				case State.MergedWithSpirit : onEnterMergedWithSpirit( _instant ); return;
			}
		}

		void onEnterNotRevealed()
		{
			mergedCamera.gameObject.SetActive( false );
			gameObject.SetActive( false );
		}

		void onEnterRevealed()
		{
			mergedCamera.gameObject.SetActive( false );
			gameObject.SetActive( true );

			animParam.animator.SetTrigger( AnimParam.revealInstantTrigger );
		}

		void onEnterMergedWithSpirit( bool _instant )
		{
			gameObject.SetActive( true );

			//anim
			if( _instant )
			{
				// Only the instant path starts the credits here; on the animated path,
				// mergeEndCoroutine starts them after the fade.
				animParam.animator.SetTrigger( AnimParam.mergeInstantTrigger );

				StartCoroutine( creditsCoroutine() );
			}
			else
			{
				animParam.animator.SetTrigger( AnimParam.mergeTrigger );
			}
		}

		#endregion

		public void show()
		{
			gameObject.SetActive( true );
			goToState( State.Revealed , true );
		}

		public void hide()
		{
			goToState( State.NotRevealed , true );
		}

		#region twist rleasable

		void ITwistReleasable.startTwist()
		{
			activationCount = 0;

			Manager.camera.register( subject , true , 1 );
		}

		void ITwistReleasable.doReleaseStep()
		{
			activationCount++;
		}

		void ITwistReleasable.endTwist()
		{
			StartCoroutine( mergeEndCoroutine() );
		}

		/// <summary>
		/// True only at exactly three steps, counted since the last startTwist.
		/// </summary>
		bool ITwistReleasable.shouldEndTwist => activationCount == 3;

		TwistReleasableMode ITwistReleasable.mode => TwistReleasableMode.Merge;

		IEnumerator mergeEndCoroutine()
		{
			mergeCutscene.play();
			
			while( mergeCutscene.isPlaying )
				yield return Wait.forNextFrame;

			// If CS_merge already switched the state during the cutscene, this call returns early
			// and the merge trigger is not fired again.
			goToState( State.MergedWithSpirit , false );
			mergedCamera.gameObject.SetActive( true );

			QuestManager.setCompleted( Quest.FoxGuardian );

			yield return Manager.ui.fade.fadeIn();

			StartCoroutine( creditsCoroutine() );
		}

		/// <summary>
		/// Called from cutscene.json
		/// </summary>
		public void CS_merge()
		{
			goToState( State.MergedWithSpirit , false );
		}

		#endregion

		#region crerdit

		IEnumerator creditsCoroutine()
		{
			//wait for spring bgm
			while( Manager.audio.isAnyBackgroundMusicPlaying )
				yield return Wait.forNextFrame;

			mergedCamera.gameObject.SetActive( true );
			Manager.main.player.setInactive();
			creditsCutscene.play();

			while( creditsCutscene.isPlaying )
				yield return Wait.forNextFrame;

			// Waits three more seconds after the credits cutscene ends before loading the main
			// menu.
			yield return Wait.forSeconds( 3 );
			
			Manager.main.goToMainMenu( true );
		}
		#endregion
	}
}
