/*
 * Controls a title screen that can follow the camera and drift with Perlin noise. Animator states
 * make it appear, disappear or idle. A trigger shows it, a fade-out plays the disappear animation
 * and the music once, and an animation event hides it.
 */
using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons {
  public abstract class TitleScreen : BaseMonoBehaviour {
    public static readonly int idleHash = Animator.StringToHash("idle");
    public static readonly int disappearHash = Animator.StringToHash("disappear");
    public static readonly int appearHash = Animator.StringToHash("appear");

    public enum Mode {
      FadeOutOnMove,
      FadeInFromTrigger,
      CinemaDirector
    }

    public bool usePerlinMove = true;
    [DependsOn("usePerlinMove")]
    public PerlinUtility.Param perlinParam = new PerlinUtility.Param() { amplitude = new Vector2(0.1f, 0.1f), offset = new Vector2(-100, 100), speed = new Vector2(0.1f, 0.05f) };
    private float perlinPower = 0;
    [DependsOn("usePerlinMove")]
    public Transform perlinMoveRoot;

    public bool centerOnCamera = true;
    public bool autoCenterOnCamera = false;
    private bool centerOnCameraDone = false;

    public Animator animator;
    public Mode mode;

    public AudioSource music;

    private bool centerOnCameraEveryFrame = false;

    /// <summary>
    /// Has an effect only in FadeInFromTrigger mode; activates the object and restarts the appear
    /// animation.
    /// </summary>
    public void fadeInFromTrigger() {
      if (mode != Mode.FadeInFromTrigger) {
        return;
      }

      gameObject.SetActive(true);
      animator.Play(appearHash, 0);
    }
    protected override void LateUpdate() {
      dummy_LateUpdate();

      // Continuous following eases toward the camera; otherwise centering happens once, as a snap.
      if (centerOnCameraEveryFrame || autoCenterOnCamera) {
        doCenterOnCamera(true);
      } else if (centerOnCamera && centerOnCameraDone == false) {
        doCenterOnCamera();
      }

      if (usePerlinMove && perlinMoveRoot) {
        // perlinPower eases from 0 toward 1, so the drift grows in gently rather than jumping.
        perlinPower = Math2d.interpolateTo(perlinPower, 1, Time.deltaTime, 3);
        Vector3 offset = PerlinUtility.generate2d(perlinParam, Time.time, perlinPower);
        perlinMoveRoot.localPosition = offset;
      }
    }

    public void doCenterOnCameraEveryFrame() {
      centerOnCameraEveryFrame = true;
    }
    public void doCenterOnCamera(bool _lerp = false) {
      Vector3 cameraPosition = Manager.camera.position;
      cameraPosition.z = transform.position.z;
      // Outside play mode the position snaps instead of easing.
      if (_lerp && Application.isPlaying) {
        transform.position = Math2d.interpolateTo(transform.position, cameraPosition, Time.deltaTime, 10);
      } else {
        transform.position = cameraPosition;
      }
      centerOnCameraDone = true;
    }
    /// <summary>
    /// Turning looping off makes the music play once through.
    /// </summary>
    private void onFadeOutTitleScreen() {
      animator.Play(disappearHash, 0);
      if (music) {
        music.loop = false;
        music.Play();
      }
    }
    [UsedImplicitly]
    private void animEvent_disappearDone() {
      gameObject.SetActive(false);
    }

  }
}
