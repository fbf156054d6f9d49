/*
 * Provides parameterless public methods that act on Manager.main.player, so each can be wired to a
 * cutscene as a single call. Every method except returnToMainMenu does nothing outside play mode,
 * either directly or through giveControlBack. Some build an event from serialized data and send it
 * to the player's game object, while the rest teleport the player, lock or unlock its camera
 * subject, switch AI control or add powers. The data structs below carry the inspector-set
 * parameters that those methods read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	public abstract class CutscenePlayerHelper : BaseMonoBehaviour
	{
		/// <summary>
		/// Parameters that hideDuringFeedback passes unchanged to the player's hideDuringFeedback.
		/// </summary>
		[System.Serializable]
		public struct HideDuringFeedbackData
		{
			public FeedbackController feedback;
			public float delay;
		}
		
		/// <summary>
		/// Read by both teleport and teleportFall; spiritSkin is applied through setPower on the
		/// Spirit power before the player is moved.
		/// </summary>
		[System.Serializable]
		public struct TeleportData
		{
			public Transform transform;
			public bool facingRight;
			public bool spiritSkin;
		}
		
		/// <summary>
		/// Copied field by field into a MoveToTargetEvent by moveToTarget.
		/// </summary>
		[System.Serializable]
		public struct MoveToData
		{
			public Transform transform;
			public MoveToTargetFacing facing;
			public bool useAdaptativeRawInput;
			public float minRawInput;
			public float minRawInputDistance;
		}
		
		public TeleportData teleportData;
		public MoveToData moveToData;
		public Transform hackHideDuringCutsceneBeginTransform;
		public Transform hackHideDuringCutsceneEndTransform;
		public HideDuringFeedbackData hideDuringFeedbackData;
		
		/// <summary>
		/// Does nothing when no target transform is set; otherwise the movement itself is left to
		/// whatever handles MoveToTargetEvent on the player's game object.
		/// </summary>
		public void moveToTarget() {
			if(!Application.isPlaying)
				return;
			
			if(!moveToData.transform)
				return;
			
			var moveToTargetEvent = new MoveToTargetEvent { 
				sender = this, 
				target = moveToData.transform,
				moveToTargetFacing = moveToData.facing,
				useAdaptativeRawInput = moveToData.useAdaptativeRawInput,
				minRawInputDistance = moveToData.minRawInputDistance,
				minRawInput = moveToData.minRawInput,
			};
			Manager.main.player.gameObject.sendEvent(moveToTargetEvent);
		}
		
		/// <summary>
		/// The skin is set before the move. teleport and teleportFall differ only in the force-face
		/// argument, which is true here and false in teleportFall.
		/// </summary>
		public void teleport() {
			if(!Application.isPlaying)
				return;
			
			var player = Manager.main.player;
			player.setPower(PlayerController.Power.Spirit, teleportData.spiritSkin);
			player.teleportTo(
				teleportData.transform.position,		// Position
				null,											// Velocity
				teleportData.facingRight,						// Facing
				true,											// Retake control
				true,											// Force face
				_tryStickCastDist: 20);					// Force falling, stay spawned in the cutscene to proper grid loading
		}
		
		public void teleportFall() {
			if(!Application.isPlaying)
				return;
			
			var player = Manager.main.player;
			player.setPower(PlayerController.Power.Spirit, teleportData.spiritSkin);
			player.teleportTo(
				teleportData.transform.position,		// Position
				null,											// Velocity
				teleportData.facingRight,						// Facing
				true,											// Retake control
				false,											// Force face
				_tryStickCastDist: 20);					// Force falling, stay spawned in the cutscene to proper grid loading
		}
		
		/// <summary>
		/// Unlike unlockSubject, this also re-enables rect updates on the camera subject after
		/// releasing its XY lock.
		/// </summary>
		public void resetLock() {
			if(!Application.isPlaying)
				return;
			var player = Manager.main.player;
			
			player.subject.lockMove(false, PlayerCameraSubject.LockMode.XY);
			
			var subject = player.subject;
			subject.enableRectsUpdate();
		}
		
		public void setInactive() {
			if(!Application.isPlaying)
				return;
			Manager.main.player.setInactive();
		}
		
		public void hideDuringFeedback() {
			if(!Application.isPlaying)
				return;
			var data = hideDuringFeedbackData;
			Manager.main.player.hideDuringFeedback(data.feedback, data.delay);
		}
		
		public void enableEye() {
			if(!Application.isPlaying)
				return;
			Manager.main.player.addPower(PlayerController.Power.SpiritReceptacle);
		}
		
		public void lockSubject() {
			if(!Application.isPlaying)
				return;
			Manager.main.player.subject.lockMove(true, PlayerCameraSubject.LockMode.XY);
		}
		public void unlockSubject() {
			if(!Application.isPlaying)
				return;
			Manager.main.player.subject.lockMove(false, PlayerCameraSubject.LockMode.XY);
		}
		
		public void triggerYap() {
			if(!Application.isPlaying)
				return;
			Manager.main.player.triggerYap();
		}
		
		public void hackHideDuringCutsceneBegin() {
			if(!Application.isPlaying)
				return;
			Manager.main.player.hackHideDuringCutsceneBegin(hackHideDuringCutsceneBeginTransform);
		}
		public void hackHideDuringCutsceneEnd() {
			if(!Application.isPlaying)
				return;
			Manager.main.player.hackHideDuringCutsceneEnd(hackHideDuringCutsceneEndTransform);
		}
		
		/// <summary>
		/// Puts the player's AI in Wait mode; control comes back through giveControlBack or one of
		/// its two aliases.
		/// </summary>
		public void takeControlBegin() {
			if(!Application.isPlaying)
				return;
			if(!Manager.main.player)
				return;
			Manager.main.player.ai.beginControl(PlayerAI.Mode.Wait);
		}
		public void takeControlBegin_withLimitedControls() {
			if(!Application.isPlaying)
				return;
			if(!Manager.main.player)
				return;
			Manager.main.player.ai.beginControl(PlayerAI.Mode.WaitWithLimitedControls);
		}
		/// <summary>
		/// takeControlEnd and playerGiveControlBack only forward to giveControlBack, so all three
		/// behave the same.
		/// </summary>
		public void takeControlEnd() {
			giveControlBack();
		}
		public void playerGiveControlBack() {
			giveControlBack();
		}
		public void giveControlBack() {
			if(!Application.isPlaying)
				return;
			if(!Manager.main.player)
				return;
			Manager.main.player.ai.giveControlBack();
		}
		
		/// <summary>
		/// Start is sent with allowEdgeTransition set, while stopStuckOnPlatform leaves that field
		/// at its default.
		/// </summary>
		public void startStuckOnPlatform() {
			if(!Application.isPlaying)
				return;
			if(!Manager.main.player)
				return;
			StuckOnPlatformEvent stuckOnPlatformEvent = new StuckOnPlatformEvent();
			stuckOnPlatformEvent.sender = this;
			stuckOnPlatformEvent.state = StuckOnPlatformEvent.State.Start;
			stuckOnPlatformEvent.allowEdgeTransition = true;
			Manager.main.player.gameObject.sendEvent(stuckOnPlatformEvent);
		}
		public void stopStuckOnPlatform() {
			if(!Application.isPlaying)
				return;
			if(!Manager.main.player)
				return;
			StuckOnPlatformEvent stuckOnPlatformEvent = new StuckOnPlatformEvent();
			stuckOnPlatformEvent.sender = this;
			stuckOnPlatformEvent.state = StuckOnPlatformEvent.State.Stop;
			Manager.main.player.gameObject.sendEvent(stuckOnPlatformEvent);
		}
		
		public void grantAutumn() {
			if(!Application.isPlaying)
				return;
			if(!Manager.main.player)
				return;
			Manager.main.player.addPower(PlayerController.Power.Autumn);
		}
		/// <summary>
		/// Adds the same power as enableEye, but also skips the call when there is no player.
		/// </summary>
		public void grantSpiritReceptable() {
			if(!Application.isPlaying)
				return;
			if(!Manager.main.player)
				return;
			Manager.main.player.addPower(PlayerController.Power.SpiritReceptacle);
		}
		
		/// <summary>
		/// The coroutine runs on Manager.main rather than on this component, so it does not depend
		/// on this component staying enabled.
		/// </summary>
		public void returnToMainMenu() {
			Manager.main.StartCoroutine(returnToMainMenuCoroutine());
		}
		
		/// <summary>
		/// avoidPause stays set for the 4-second black fade and is cleared just before
		/// goToMainMenu. AI control is released and the player made inactive only after the fade
		/// has finished.
		/// </summary>
		private IEnumerator returnToMainMenuCoroutine() {
			Manager.main.avoidPause = true;
			yield return Manager.ui.fade.fadeOut(4f, true, null, false, UIFadeEffect.Type.BlackFade);
			var player = Manager.main.player;
			player.ai.giveControlBack();
			player.setInactive();
			Manager.main.avoidPause = false;
			Manager.main.goToMainMenu(true);
		}
	}
}
