/*
 * When triggered at runtime, this action launches the player in a jump from startPos, or from this
 * action's own transform when startPos is unset. The jump uses the configured direction, impulse
 * and gravity.
 */
using CinemaDirector;
using Swing;
using ZaltaTia.Seasons;
using UnityEngine;

namespace CinemaDirector.Swing {
  [CutsceneItem("Swing", "Player Jump", CutsceneItemGenre.GlobalItem)]
  public class PlayerJump : CinemaGlobalAction {
    public Transform startPos;
    public Angle angle;
    public float gravity;
    public float impulse;
    public bool mirrored = false;
    public Transform debugPreview = null;

    Vector2 getDir() {
      if(mirrored) {
        // Subtracting from pi mirrors the direction horizontally. For example, 30 degrees becomes
        // 150 degrees, which flips the x component and keeps the y component.
        return (Angle.pi - angle).toDirection();
      }
      return angle.toDirection();
    }

    public override void Trigger() {
      if (!Application.isPlaying) {
        return;
      }

      var pos = startPos ? startPos.position2d() : transform.position2d();
      var manager = Manager.main;
      var player = manager.player;
      player.triggerJumpFromCutscene(PhysicsCurveContext.AutoSwap, pos, getDir(), impulse, gravity);
    }

    public override void End() {
    }
  }
}
