/*
 * Moves a glow item along its shaft in a looping coroutine, scaling it from the start width to the
 * end width and fading it in and out through an animator float. moveStart begins a fresh loop, and
 * moveEnd lets the current pass finish before the loop ends and the visual root is hidden.
 */
using System.Collections;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Time = UnityEngine.Time;

namespace ZaltaTia.Seasons
{
    public abstract class CrystalLightShaftItem : BaseMonoBehaviour
    {
        CrystalLightShaft shaft;
        Coroutine moveCoroutine;
        float distance;
        public class AnimParams
        {
            public static readonly int appearFactor = Animator.StringToHash("appear factor");
        }
        
        [Header("internal")]
        [SerializeField] Transform animRoot;
        [SerializeField] Animator animator;

        protected override void OnEnable() {
            base.OnEnable();
            // The visual stays hidden until a move starts.
            animRoot.gameObject.SetActive(false);
        }
        
        public void moveStart(CrystalLightShaft _shaft) {
            this.shaft = _shaft;
            // Any running loop is stopped first, so only one coroutine moves the item.
            if (moveCoroutine != null) {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
            moveCoroutine = StartCoroutine(moveAlongShaft());
        }

        bool stopMoveAfterLoop;
        public void moveEnd() {
            stopMoveAfterLoop = true;
        }

        IEnumerator moveAlongShaft() {
            // Ends and widths are read once when the loop starts, so later shaft changes apply
            // only from the next moveStart.
            var startPos = shaft.startPos;
            var endPos = shaft.endPos;
            var startScale = shaft.widthBeg.uniform();
            var endScale = shaft.widthEnd.uniform();
            // The 0.1 floor keeps the division below defined when both ends coincide.
            var maxDistance = Mathf.Max(Vector2.Distance(startPos, endPos), .1f);
            distance = 0;
            transform.position = Vector3.Lerp(startPos, endPos, 0);
            transform.rotation = shaft.transform.rotation;
            animRoot.gameObject.SetActive(true);
            this.stopMoveAfterLoop = false;
            bool move = true;
            while (move) {
                // Advances 5 units per second along the shaft.
                distance += Time.deltaTime * 5;
                var t  =  Mathf.Clamp01(distance / maxDistance);
                transform.position = Vector3.Lerp(startPos, endPos, t);
                transform.localScale = Vector3.Lerp(startScale, endScale, t);
                // The factor rises and then falls: t 0.25 gives 0.5, t 0.5 gives 1, and t 0.75
                // gives 0.5.
                float appearFactor = t < .5f ? t * 2 : 1-(t-.5f) * 2;
                animator.SetFloat(AnimParams.appearFactor, appearFactor.smooth());
                
                // Each pass restarts from the start, and the stop flag is checked only here, so
                // moveEnd always lets the current pass finish.
                if (distance > maxDistance) {
                    distance = 0;
                    if (stopMoveAfterLoop) {
                        move = false;
                    }
                }
                
                yield return Wait.forNextFrame;
            }
            moveCoroutine = null;
            animRoot.gameObject.SetActive(false);
        }
    }
}
