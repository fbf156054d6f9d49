/*
 * Runs a scripted walk between two regions when the player enters this object's trigger. It locks
 * horizontal movement, hands the player to the AI and fades to black, then shows a loading screen,
 * saves and optionally streams pages. It then validates a checkpoint in the exit region, teleports
 * the player and fades back in until the exit point is passed. Direction comes from the player's X
 * against the trigger sender's X: the side the player starts on gives the entering Info and the
 * other side gives the exiting one. Enabled instances share a static list so that streaming
 * setting changes can re-apply which camera constraints and page loaders are active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
	public abstract class RegionTransition : BaseMonoBehaviour,
		IEventListener<TriggerData>,
		IMainMenuListener
	{
		[System.Serializable]
		public struct Info
		{
			public RegionId regionId;
			public StreamingPageLoader pageLoader;
			public Transform exitFrom;
			public Transform exitTo;
			public Transform enterTo;
			public Transform validSubject;
			public Swing.Geometry.CameraConstraint cameraConstraint;

			/// <summary>
			/// The camera constraint is active only while fade transitions are on. The page loader
			/// is active unless transitions are on and all pages are preloaded; with both settings
			/// on, the coroutine streams the pages itself through transitionToRegion.
			/// </summary>
			internal void setActive()
			{
				if (cameraConstraint)
					cameraConstraint.gameObject.SetActive(enableTransitions);

				if (pageLoader)
					pageLoader.gameObject.SetActive(!enableTransitions || !preloadAllPages);
			}
		}

		public Info left;
		public Info right;
		public float enterFadeDuration = 1f;
		public float exitFadeDuration = 1f;

		[Tooltip("if set, will trigger a bear dialog trigger during the transition")]
		public BearDialogTrigger bearDialog;

		private bool inTransition;
		private bool transitionLeftToRight;
		private UIRegionName uiRegionName;
		private Coroutine coroutine;

		private static bool enableTransitions { get { return Manager.data.streaming.debugUseFadeBetweenRegions; } }
		private static bool preloadAllPages { get { return Manager.data.streaming.preloadAllPages; } }

		/// <summary>
		/// Walked by onStreamingSettingsChanged; entries are added in OnEnable and removed in
		/// OnDisable, so only enabled instances are refreshed.
		/// </summary>
		private static readonly List<RegionTransition> regionTransitions = new List<RegionTransition>();

		public static void onStreamingSettingsChanged()
		{
			foreach (var obj in regionTransitions)
				obj.checkSettings();
		}

		private void checkSettings()
		{
			left.setActive();
			right.setActive();
		}

		protected override void OnEnable()
		{
			dummy_OnEnable();

			regionTransitions.addOnce(this);

			Manager.main.register(this);
			checkSettings();
		}

		protected override void OnDisable()
		{
			dummy_OnDisable();

			regionTransitions.Remove(this);

			Manager.main.unregister(this);
		}

		protected override void Start()
		{
			dummy_Start();

			uiRegionName = Manager.ui.regionName;
		}

		/// <summary>
		/// Ignores events while fades are disabled, while a transition is already running, or for
		/// any trigger state other than Enter, so repeated Enter events cannot start a second
		/// coroutine.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			if (!enableTransitions)
				return;

			if (inTransition)
				return;

			if (_event.state != TriggerData.State.Enter)
				return;

			// For example, a player at x=3 and a trigger at x=5 gives left-to-right, so the left
			// Info is entered and the right one is exited.
			transitionLeftToRight = Manager.main.player.transform.positionX() < _event.sender.transform.positionX();
			coroutine = StartCoroutine(transitionCoroutine());
		}

		private IEnumerator transitionCoroutine()
		{
			inTransition = true;

			var player = Manager.main.player;
			player.subject.lockMove(true, PlayerCameraSubject.LockMode.X);
			player.ai.beginControl(PlayerAI.Mode.RegionTransitionEnter);
			player.ai.raw.inputs.leftX = transitionLeftToRight ? +1f : -1f;

			var fade = Manager.ui.fade;
			fade.fadeOut(enterFadeDuration, true, null, false, UIFadeEffect.Type.BlackFade);

			Info infoEnter = transitionLeftToRight ? left : right;
			Info infoExit = transitionLeftToRight ? right : left;

			// Stops waiting as soon as the player is inactive or has passed the enter point, and
			// then lets the fade finish.
			while (!player.isInactive() && !pointReached(infoEnter.enterTo, transitionLeftToRight))
				yield return Wait.forNextFrame;

			while (fade.fading)
				yield return Wait.forNextFrame;

			player.setInactive();

			// The extra second after dialog audio ends is only spent when audio was playing at
			// this point.
			if (Manager.audio.dialog.isPlaying)
			{
				while (Manager.audio.dialog.isPlaying)
					yield return Wait.forNextFrame;

				yield return Wait.forSeconds(1);
			}

			Manager.ui.loadingScreen.show(transitionLeftToRight, true);

			GameSave.current.saveToStorage(false);

			bool bearDialogTriggered = bearDialog && bearDialog.trigger();
			if (bearDialogTriggered)
			{
				while (bearDialog.isPlaying)
					yield return Wait.forNextFrame;

				Manager.ui.loadingScreen.show(transitionLeftToRight, true);
			}

			// When pages are not all preloaded, setActive keeps the page loaders enabled instead.
			// Here the entered region's pages are unloaded and the exit region's preload pages are
			// loaded.
			if (preloadAllPages)
				yield return Manager.streaming.transitionToRegion(infoEnter.regionId, infoExit.regionId);

			// Searches near this object's own position, restricted to the exit region; the save
			// that follows only happens when a checkpoint is found.
			var firstCheckpoint = CheckpointManager.getNearestCheckpoint(transform.position2d(), infoExit.regionId);
			if (firstCheckpoint)
			{
				firstCheckpoint.validate(transitionLeftToRight ? Checkpoint.FacingMode.Left : Checkpoint.FacingMode.Right);
				GameSave.current.saveToStorage(-1, true, false);
			}

			yield return Manager.ui.loadingScreen.hide(0.2f);

			player.ai.beginControl(PlayerAI.Mode.RegionTransitionExit);
			player.ai.raw.inputs.leftX = transitionLeftToRight ? +1f : -1f;

			player.teleportTo(infoExit.exitFrom.position, null, transitionLeftToRight, false, true, 20f, false, true);
			player.subject.lockAtPosition(infoExit.validSubject.position);
			player.subject.onTeleport();

			player.resetEffects();

			fade.fadeIn(exitFadeDuration, true, null, false, UIFadeEffect.Type.BlackFade);
			this.uiRegionName.display(infoExit.regionId);

			// Unlike the entry loop, this wait has no inactivity check and ends only when the exit
			// point is passed.
			while (!pointReached(infoExit.exitTo, transitionLeftToRight))
				yield return Wait.forNextFrame;

			player.subject.lockMove(false, PlayerCameraSubject.LockMode.XY);
			player.ai.giveControlBack();

			if (bearDialogTriggered && bearDialog.postDialog)
				Manager.audio.dialog.play(bearDialog.postDialog, false, false, true, false);

			inTransition = false;
			coroutine = null;

			var hub = Manager.gameplay.hub;
			if (hub)
				hub.checkRestoreCutscene();
		}

		/// <summary>
		/// The comparison is strict: moving left-to-right with a point at x=10, a player at x=10
		/// gives false and one at x=10.1 gives true.
		/// </summary>
		private bool pointReached(Transform _point, bool _leftToRight)
		{
			var playerX = Manager.main.player.transform.position2d().x;

			if (_leftToRight)
				return playerX > _point.transform.positionX();
			else
				return playerX < _point.transform.positionX();
		}

		/// <summary>
		/// Clears the running coroutine and the busy flag so that a later trigger Enter can start a
		/// new transition.
		/// </summary>
		void IMainMenuListener.onReturnToMainMenu()
		{
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
				coroutine = null;
				inTransition = false;
			}
		}
	}
}
