/*
 * Self-destroying feedback prefab animated over time seconds by a cursor running from 0 to 1. The
 * scale curve sizes the root, and the alpha curve fades the sprite. When a distortion renderer is
 * set, a third curve drives its _Fade while its shader time is advanced manually. Stim emitters
 * take the owner as sender at Start; the fullscreen ones switch on past the midpoint, and all of
 * them are disabled just before the object is destroyed.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class Yap : FeedbackPrefab
    {
        public float time = 1f;

        [UnityEngine.Serialization.FormerlySerializedAs("distance")]
        public float radius = 5f;
        public float distortionRadiusFactor = 1.5f;
        public float distortionSpeed = 10f;
        public float distortionTimeOffset = 2.5f;
        private float distortionTime;
        public AnimationCurve scaleCurve;
        public AnimationCurve alphaCurve;
        public AnimationCurve alphaDistortionCurve;

        private const float minScaleFactor = 1 / 1000f, maxScaleFactor = 1;

        public Transform root;
        public SpriteRenderer visualSprite;
        public MeshRenderer distortionRenderer;

        public StimEmitter fullscreenStim;

        public StimEmitter stim;

        public StimEmitter stimFeedbackRelay;
        public StimEmitter fullscreenStimFeedbackRelay;

        private float timeLeft;

        ZaltaTia.SwingMaterialPropertyBlock propertyBlock;

        protected override void Awake() {
            base.dummy_Awake();

            // Applies the cursor-0 scale before the first Update, so the object starts at the
            // beginning of its animation.
            this.scaleRoot(0);

            this.timeLeft = this.time;

            if (this.fullscreenStim) this.fullscreenStim.enabled = false;
            if (this.fullscreenStimFeedbackRelay) this.fullscreenStimFeedbackRelay.enabled = false;

            if (this.distortionRenderer) {
                this.propertyBlock = new ZaltaTia.SwingMaterialPropertyBlock(this.distortionRenderer);
                this.propertyBlock.SetFloat("_Fade", 0);
                this.propertyBlock.SetFloat("_ManualTimeToggle", 1f);
                this.propertyBlock.SetFloat("_ManualTime", this.distortionTime + this.distortionTimeOffset);
                this.distortionRenderer.SetPropertyBlock(this.propertyBlock.block);

                // The distortion quad spans distortionRadiusFactor times the diameter: with the
                // defaults, 1.5 * 5 * 2 = 15 on x and y, and z is 0.
                float distortionScale = this.distortionRadiusFactor * this.radius * 2;
                this.distortionRenderer.transform.localScale = new Vector3(distortionScale, distortionScale);
            }

        }

        protected override void Start() {
            base.dummy_Start();

            if (this.stim) this.stim.sender = this.owner;
            if (stimFeedbackRelay) stimFeedbackRelay.sender = owner;

            if (this.fullscreenStim) this.fullscreenStim.sender = this.owner;
            if (fullscreenStimFeedbackRelay) fullscreenStimFeedbackRelay.sender = owner;

        }

        protected override void Update() {
            base.dummy_Update();

            // The check comes before the decrement, so the object is destroyed on the frame after
            // timeLeft reaches zero. A time of zero or less destroys it on the first Update,
            // before any division by time.
            if (this.timeLeft <= 0) {

                if (this.stim) this.stim.enabled = false;
                if (stimFeedbackRelay) stimFeedbackRelay.enabled = false;

                if (this.fullscreenStim) this.fullscreenStim.enabled = false;
                if (this.fullscreenStimFeedbackRelay) this.fullscreenStimFeedbackRelay.enabled = false;

                Destroy(this.gameObject);

                return;
            }

            this.timeLeft -= Time.deltaTime;

            // Elapsed fraction: a time of 1 with timeLeft 0.25 gives 0.75, and Clamp01 holds it at
            // 1 once timeLeft goes negative.
            float cursor = 1 - Mathf.Clamp01(this.timeLeft / this.time);

            this.scaleRoot(cursor);

            float alpha = this.alphaCurve.Evaluate(cursor);
            this.visualSprite.color = Color.white.a(alpha);

            if (this.distortionRenderer) {

                this.propertyBlock.SetFloat("_Fade", this.alphaDistortionCurve.Evaluate(cursor));
                this.propertyBlock.SetFloat("_ManualTimeToggle", 1f);
                this.propertyBlock.SetFloat("_ManualTime", this.distortionTime + this.distortionTimeOffset);
                this.distortionRenderer.SetPropertyBlock(this.propertyBlock.block);
                // Incremented after sending, so the shader receives the previous frame's
                // accumulated time plus the offset.
                this.distortionTime += Time.deltaTime * this.distortionSpeed;
            }

            if (this.fullscreenStim && cursor > .5f) this.fullscreenStim.enabled = true;
            if (this.fullscreenStimFeedbackRelay && cursor > .5f) this.fullscreenStimFeedbackRelay.enabled = true;
        }

        void scaleRoot(float _cursor) {

            // Lerp maps curve output 0..1 to 1/1000..1 of the diameter: with radius 5, a curve
            // value of 1 gives 10 and a value of 0 gives 0.01.
            float scaleFactor = Mathf.Lerp(minScaleFactor, maxScaleFactor, this.scaleCurve.Evaluate(_cursor)) * this.radius * 2;
            this.root.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

        }

    }
}
