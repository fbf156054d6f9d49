/*
 * Plays feedback controllers: each entry's data can spawn a prefab and start camera and rumble
 * effects through Manager.camera and Manager.rumble. Initialization registers this object as
 * Manager.feedback and publishes its serialized bank as Feedback.bank.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class FeedbackManager : BaseManager
    {
        [SerializeField]
        private FeedbackBank bank;

        [SerializeField]
        private FeedbackPlayer m_globalFeedbackPlayer;
        public FeedbackPlayer globalFeedbackPlayer { get { return this.m_globalFeedbackPlayer; } }

        public bool allowHighlightInteraction = true;

        protected override void initInternal() {
            Manager.feedback = this;
            Feedback.bank = this.bank;
        }

        /// <summary>
        /// Each entry is handled on its own, so one entry can spawn a prefab, play a camera effect
        /// and a rumble together; prefabs spawned here get a unit scale factor and no controller
        /// reference.
        /// </summary>
        public void play(FeedbackController _feedbackController, Vector3 _position, BaseMonoBehaviour _owner, Transform _parent = null) {
            foreach (FeedbackController.ConditionalFeedback f in _feedbackController.feedbacks) {
                if (f.feedbackData.prefab) {
                    spawnPrefab(f.feedbackData.prefab, _position, Vector3.one, _owner, _parent, null);
                }
                if (f.feedbackData.camera) {
                    Manager.camera.play(f.feedbackData.camera);
                }
                if (f.feedbackData.rumble) {
                    Manager.rumble.play(f.feedbackData.rumble);
                }
            }
        }

        public FeedbackPrefab spawnPrefab(FeedbackPrefab _model, Vector3 _position, Vector3 _scaleFactor, BaseMonoBehaviour _owner, Transform _parent, FeedbackController _feedbackController, bool _keepRotation = false) {

            // The parent is the given transform, or else the owner's nearest RenderSlicePage; if
            // there is neither, nothing is spawned and null is returned.
            Transform instanceHolder;
            if (_parent) {
                instanceHolder = _parent;
            } else {
                RenderSlicePage page = _owner.GetComponentInParent<RenderSlicePage>();
                if (!page) return null;
                instanceHolder = page.gameObject.transform;
            }

            FeedbackPrefab r = BaseMonoBehaviour.instantiate(_model, instanceHolder, (_instance) => {

                _instance.owner = _owner;
                _instance.feedbackController = _feedbackController;
                Transform t = _instance.transform;

                // With a parent, position and scale are local and rotation is reset unless
                // _keepRotation is set; without one, position is in world space and the prefab's
                // own scale is passed through mult with _scaleFactor.
                if (_parent) {

                    t.localPosition = _position;
                    if (!_keepRotation) t.localEulerAngles = Vector3.zero;
                    t.localScale = Vector3.one.mult(_scaleFactor);


                } else {

                    t.position = _position;
                    t.localScale = t.localScale.mult(_scaleFactor);

                }
            });

            return r;
        }
    }

}
