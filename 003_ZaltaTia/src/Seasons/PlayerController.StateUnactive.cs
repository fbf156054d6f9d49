/*
 * Parks the player out of play. Entry unsticks the player, unregisters it from the camera, saves
 * its lifecycle state into lifeCycleStateRestore and sets SkipUpdate. It then mutes the microphone
 * while pinning the default listener, and teleports the player to (0, 0, -100). Exit restores the
 * camera, lifecycle state and microphone, but does not move the player back.
 */
using FarseerPhysics.Common;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        protected partial class StateUnactive : State
        {
            public override void onStateEnter()
            {
                base.onStateEnter();
                owner.stick.unstick();
                Manager.camera.unregister(owner.subject, 1f);
                lifeCycleStateRestore = owner.lifeCycleState;
                owner.lifeCycleState = LifeCycleState.SkipUpdate;
                owner.muteMicrophoneBegin();
                // The listener is pinned before the teleport, so it stays where the player was.
                Manager.audio.pinDefaultPlayerMicrophone(owner.transform.position);
                owner.teleportTo(new Vector3(0, 0, -100));
                owner.endUTurn(true);
            }

            public override void onStateExit()
            {
                base.onStateExit();
                Manager.camera.register(owner.subject, true, 1);
                owner.lifeCycleState = lifeCycleStateRestore;
                owner.muteMicrophoneEnd();
                Manager.audio.unpinDefaultPlayerMicrophone();
            }

            public override bool canOpenSeasonSelector()
            {
                return false;
            }

            public override bool canYap()
            {
                return false;
            }
        }
    }
}
