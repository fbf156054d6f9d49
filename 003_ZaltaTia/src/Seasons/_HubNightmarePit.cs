/*
 * Sends the player back to the last HubNightmarePitCheckpoint after they fall into the pit
 * trigger. On Enter, the player is held in a wait mode with vertical movement locked. After
 * teleportDelay the screen fades out, the player is moved and faces the checkpoint's stored
 * direction, and control returns after the fade in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace ZaltaTia.Seasons {
/// <summary>
/// The last little trigger fox fall in the hub nightmare pit
/// </summary>
public abstract class HubNightmarePit : BaseMonoBehaviour,IEventListener<TriggerData>{
[Tooltip("the time we wait before fading to black and teleporting the player after he entered the trigger")]
public float teleportDelay = 2.0f;

public FoxFeedbackBank bank;

#region State
private enum State{
Invalid,
Idle,
PlayerTeleportStart,
PlayerTeleportEnd
}
private State state;
private void goToState(State _state) {
if(state == _state) return;
state = _state;

switch(state) {
case State.PlayerTeleportStart:{

StartCoroutine(teleportPlayerStart());

break;
}
case State.PlayerTeleportEnd:{

StartCoroutine(teleportPlayerEnd());

break;
}
}
}
#endregion


private IEnumerator teleportPlayerStart(){
var player = Manager.main.player;

#region Controls
player.ai.beginControl(PlayerAI.Mode.Wait);
player.subject.lockMove(true,PlayerCameraSubject.LockMode.Y);
#endregion


if(teleportDelay > 0){
yield return Wait.forSeconds(teleportDelay);
}

// The end stage starts before the fall feedback plays, so the fade and the sound begin in the same
// frame.
goToState(State.PlayerTeleportEnd);


#region Feedback
Manager.feedback.globalFeedbackPlayer.play(bank.fallIntoHubNightmarePit);
#endregion


}
private IEnumerator teleportPlayerEnd(){


var player = Manager.main.player;
player.setInactive();

#region Fade Out
Manager.ui.fade.fadeOut(1,true,null,false);
#endregion

yield return Wait.forSeconds(1.5f);

#region Player Control
player.subject.lockMove(false);
#endregion


#region Teleport
var checkpoint = HubNightmarePitCheckpoint.lastCheckpoint;
if(checkpoint){
// If no checkpoint has been entered, or the last one was disabled, the player is not moved, but
// the fades and the release still happen.
player.teleportTo(checkpoint.transform.position,null,checkpoint.faceRight);
}
#endregion

#region Fade In
Manager.ui.fade.fadeIn(1,true,null,false);
#endregion

yield return Wait.forSeconds(0.5f);

#region Control
player.ai.endControl();
#endregion

// Going back to Idle lets the next trigger Enter start the sequence again. With the default delay
// of 2, the whole sequence takes 2 + 1.5 + 0.5 = 4 seconds.
goToState(State.Idle);
}
#region BaseMonoBehaviour
protected override void Start(){
base.Start();

goToState(State.Idle);
}
#endregion
#region Event Listener
void IEventListener<TriggerData>.onEvent(TriggerData _event){
if(_event.state != TriggerData.State.Enter) return;
goToState(State.PlayerTeleportStart);
}
#endregion
}
}
