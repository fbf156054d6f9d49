/*
 * Renders a glow post effect as one element of the Playground render slice. Awake sizes a
 * persistent combine texture from the screen size and downsample, caches shader property ids, and
 * gathers every IRenderObject under glowObjects. Enabling adds the component to the slice and
 * disabling removes it. Each render draws those objects into a half-resolution temporary target,
 * then runs the result through the four passes of postMaterial, with an optional blur and a scroll
 * step, and composites it onto the current target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Class which render the glow effect
    /// </summary>
    public abstract class PostGlow : BaseMonoBehaviour<PostGlow>, IRenderObject
    {
        public Material postMaterial;
        [Range(0, 5)]
        public int downsample;
        public GameObject[] glowObjects;
        public bool useBlur = false;
        public BlurParameters blurParams;

        /// <summary>
        /// Taken once in Awake; glow objects created or added under glowObjects later are not
        /// rendered.
        /// </summary>
        private IRenderObject[] glowObjectsRender;
        private RenderTexture combineRT = null;
        private RenderTargetIdentifier combineRTI = new RenderTargetIdentifier();

        private Vector3 camVector = new Vector3();
        private Vector3 camRenderPos = new Vector3();

        int idCamVector = 0;
        int idCamPosition = 0;
        int idColor = 0;
        int idPlayerRT = 0;
        int idCombineScroll = 0;

        /// <summary>
        /// Screen size recorded by the last updateCombineRT; the combine texture was built from it.
        /// </summary>
        int resWidth = 0;
        int resHeight = 0;

        //------------------------------------------------------------------
        protected override void Awake()
        {
            base.dummy_Awake();

            updateCombineRT();

            idCamVector = Shader.PropertyToID("_CamVector");
            idCamPosition = Shader.PropertyToID("_CamPosition");
            idColor = Shader.PropertyToID("_Color");
            idPlayerRT = Shader.PropertyToID("_PlayerRT");
            idCombineScroll = Shader.PropertyToID("_CombineScroll");

            // Seeds the previous camera position, so the first frame's camera vector is the
            // movement since Awake rather than the full position.
            camRenderPos = Manager.camera.renderPosition;

            List<IRenderObject> allRenderObjs = new List<IRenderObject>();
            foreach (GameObject go in glowObjects)
            {
                // Includes inactive children; a null result is skipped.
                IRenderObject[] children = go.getComponentsInChildren<IRenderObject>(true);
                if (children != null)
                {
                    allRenderObjs.AddRange(children);
                }
            }
            glowObjectsRender = allRenderObjs.ToArray();


        }

        protected override void OnEnable()
        {
            base.dummy_OnEnable();
            Manager.render.getSlice(RenderSliceID.Playground).add(this);
        }

        protected override void OnDisable()
        {
            base.dummy_OnDisable();
            Manager.render.getSlice(RenderSliceID.Playground).remove(this);
        }

        protected override void Update()
        {
            base.dummy_Update();
        }

        private void updateCombineRT()
        {
            resWidth = Screen.width;
            resHeight = Screen.height;

            // The previous texture is released before a new one replaces it.
            if (combineRT != null)
                combineRT.Release();

            // Each downsample step halves both sides: a 1920 x 1080 screen with downsample 2 gives
            // 480 x 270.
            combineRT = new RenderTexture(resWidth >> downsample, resHeight >> downsample, 0);
            combineRT.name = "_combineRT";
            combineRT.filterMode = FilterMode.Bilinear;
            combineRT.wrapMode = TextureWrapMode.Clamp;
            combineRT.depth = 0;
            combineRTI = new RenderTargetIdentifier(combineRT);
        }

        #region IRenderElement interface
        Transform IRenderElement.sortingTransform
        {
            get { return transform; }
            set { }
        }

        void IRenderElement.preCull(out Bounds _bounds, out RenderFlags _flags)
        {
            // Infinite bounds, together with a cullAndSort that always returns true, keep the
            // effect from being culled.
            _bounds = BoundsExtensions.infiniteBounds;
            _flags = RenderFlags.Default;
        }

        bool IRenderElement.cullAndSort(out long _sortingWeight)
        {
            _sortingWeight = RenderManager.computeSortingWeight(transform, 0);
            return true;
        }

        void IRenderElement.render(RenderContext _context)
        {
            // Necessary to scroll values
            camVector = Manager.camera.renderPosition - camRenderPos;
            // camVector is the camera movement since the previous render. Storing the new position
            // here makes the next delta relative to this frame.
            camRenderPos = Manager.camera.renderPosition;

            // The w component carries the camera's current z, not a delta.
            postMaterial.SetVector(idCamVector, new Vector4(camVector.x, camVector.y, camVector.z, Manager.camera.renderPosition.z));
            postMaterial.SetVector(idCamPosition, new Vector4(Manager.camera.renderPosition.x, Manager.camera.renderPosition.y, Manager.camera.renderPosition.z, 0));

            // Half-resolution target, independent of downsample. It is released at the end of this
            // method along with the scroll target.
            _context.cb.GetTemporaryRT(idPlayerRT, Screen.width / 2, Screen.height / 2);
            RenderTargetIdentifier playerRTI = new RenderTargetIdentifier(idPlayerRT);

            _context.cb.SetRenderTarget(playerRTI);
            _context.cb.ClearRenderTarget(true, true, Color.clear);

            foreach (IRenderObject child in glowObjectsRender)
            {
                child.render(_context);
            }

            // Pass 0 writes the glow layer into the persistent combine texture.
            _context.cb.Blit(playerRTI, combineRTI, postMaterial, 0);
            _context.cb.GetTemporaryRT(idCombineScroll, Screen.width / 2, Screen.height / 2);

            RenderTargetIdentifier combineRTIScroll = new RenderTargetIdentifier(idCombineScroll);

            if (useBlur)
            {
                // The blur reads and writes the combine texture in place, using its size and
                // format.
                BlurUtility.blur(_context.cb, combineRT.width, combineRT.height, combineRT.format, combineRTI, combineRTI, blurParams);

            }

            // Pass 1 writes into the temporary scroll target. That target is copied back
            // unchanged, and then pass 2 runs on the combine texture with no source texture.
            _context.cb.Blit(combineRTI, combineRTIScroll, postMaterial, 1);

            _context.cb.Blit(combineRTIScroll, combineRTI);
            _context.cb.Blit(null, combineRTI, postMaterial, 2);

            // The target is restored before pass 3 blends the combine texture onto the frame's
            // current target.
            _context.cb.SetRenderTarget(_context.currentRT);
            _context.cb.Blit(combineRTI, _context.currentRT, postMaterial, 3);

            _context.cb.ReleaseTemporaryRT(idPlayerRT);
            _context.cb.ReleaseTemporaryRT(idCombineScroll);

        }
        #endregion
    }
}
