/*
 * Switches a spawned piece's Animator between open and closed, either jumping straight to an idle
 * pose or playing the transition.
 */
using UnityEngine;
using Swing;
namespace ZaltaTia.Seasons {
    /// <summary>
    /// Plays the open and close animations of a spawned piece.
    /// </summary>
    public abstract class WaterfallSpawnAI : BaseMonoBehaviour {

        /// <summary>
        /// The state names are hashed once, so each Play call passes an int.
        /// </summary>
        static readonly int hash_idleOpen = Animator.StringToHash("idle open");
        static readonly int hash_idleClose = Animator.StringToHash("idle close");
        static readonly int hash_opening = Animator.StringToHash("opening");
        static readonly int hash_closing = Animator.StringToHash("closing");

        public SpriteRenderer renderer;
        [Interface(typeof(IRenderSortingTransform))]
        public MonoBehaviour renderObject;

        public IRenderSortingTransform iRenderObject {
            get { return (IRenderSortingTransform)renderObject; }
        }

        public Animator animator;

        public void setAnimState(bool _open, bool _instant) {
            if (!animator) return;

            // _open picks the open or close pair, and _instant picks the idle pose over the
            // transition. For example, open with instant false plays "opening".
            int hash = _open ? (_instant ? hash_idleOpen : hash_opening) : (_instant ? hash_idleClose : hash_closing);
            animator.Play(hash);
        }
    }

}
