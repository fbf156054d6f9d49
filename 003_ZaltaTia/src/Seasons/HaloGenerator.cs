/*
 * Renders a halo into an offscreen texture while editing and shows it on a quad. A silhouette of
 * silhouetteRoot, plus an optional mask, is drawn with a replacement shader and optionally
 * blurred. It is then combined with a separately rendered particle scene through the combine
 * shader. OnEnable builds the material, target, camera settings and property block, then hooks
 * renderHalo onto the quad's onWillRenderObject callback, so each render of the quad drives the
 * passes. Objects move into renderPassLayer for a pass and into a restore layer afterwards, which
 * is how one camera isolates each pass. The result reaches the quad as _MainTex through a shared
 * property block.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


namespace ZaltaTia.Seasons
{
    public abstract class HaloGenerator : BaseMonoBehaviour
    {
        /// <summary>
        /// At or below 0.001 the quad is hidden and the particle scene deactivated in Update;
        /// otherwise it is sent as _Power to the combine material.
        /// </summary>
        [Range(0,10)]
        public float power = 1f;

        public Shader combine;
        public Shader silhouette;

        public Vector2 offset = Vector2.zero;
        [Range(0, 30)]
        public float size = 15.0f;

        /// <summary>
        /// Side length of the square final target; read only when OnEnable builds it.
        /// </summary>
        [Range(32, 1024)]
        public int finalTargetSize = 512;
        [Range(32, 1024)]
        public int silhouetteTargetSize = 64;
        /// <summary>
        /// Base side length of the particle texture, divided by the halo's lossy x scale at render
        /// time.
        /// </summary>
        [Range(32, 1024)]
        public int particleSceneTargetSize = 512;

        /// <summary>
        /// Sampled at Time.time and added to the blur size on each render.
        /// </summary>
        public AnimationCurve blurSizeOffset;

        public bool blur = true;
        public BlurParameters blurParam = BlurParameters.defaultParameters;

        public GameObject silhouetteRoot;
        public GameObject particleSceneRoot;
        public GameObject silhouetteMaskRoot;

        public RendererCallbackProxy quadProxy;

        /// <summary>
        /// These objects are put into restoreSilhouetteLayer right after the silhouette or mask
        /// root moves to the pass layer, so they stay out of that render even when nested under the
        /// root.
        /// </summary>
        public List<GameObject> silhouetteExclusionList = new List<GameObject>();

        public RenderLayer renderPassLayer;
        public RenderLayer restoreSilhouetteLayer;
        public RenderLayer restoreParticleSceneLayer;

        public DebugMode debugMode;

        Material combineMaterial;
        public Camera renderCamera;

        RenderTarget renderTarget;
        SwingMaterialPropertyBlock propertyBlock;

        protected override void OnEnable()
        {
            base.OnEnable();

            // In play mode the component turns itself off and skips all setup, so halos are only
            // generated outside play mode.
            if(Application.isPlaying == true)
            {
                this.enabled = false;
                return;
            }
            else
            {
                createMaterial();
                createRenderTexture();
                createRenderCamera();
                createMaterialPropertyBlock();
                syncCameraAndQuad();
                registerCallback();
            }
        }

        void registerCallback()
        {
            // The halo refreshes whenever the quad is about to be rendered.
            quadProxy.onWillRenderObject += onWillRenderObject;
        }

        void onWillRenderObject()
        {
            renderHalo();
        }

        void createMaterial()
        {
            this.combineMaterial = new Material(this.combine);
        }

        void createRenderTexture()
        {
            this.renderTarget = new RenderTarget(this.finalTargetSize, this.finalTargetSize);
            this.renderTarget.name = "halo - " + this.name;
        }

        void createMaterialPropertyBlock()
        {
            this.propertyBlock = new SwingMaterialPropertyBlock(quadProxy.renderer);
        }

        void createRenderCamera()
        {
            // Disabled so it renders only through the explicit calls in renderHalo; the clip range
            // of -100 to 100 keeps objects on both sides of the camera plane.
            if(renderCamera)
            {
                renderCamera.enabled = false;
                renderCamera.nearClipPlane = -100f;
                renderCamera.farClipPlane = 100f;
                renderCamera.orthographic = true;
            }
        }

        void syncCameraAndQuad()
        {
            if(!renderCamera)
                return;

            // Example: size 15 at lossy x scale 2 gives orthographic size 15, a view 30 units
            // tall.
            var cameraSize = transform.lossyScale.x * size;
            renderCamera.orthographicSize = cameraSize * 0.5f;
            quadProxy.transform.localScale = new Vector3(size, size, 1);
        }

        void applyRenderingLayer(GameObject _root, RenderLayer _layer)
        {
            _root.setLayerRecursively((int)_layer);
        }

        void applyRenderingLayer(List<GameObject> _list, RenderLayer _layer)
        {
            foreach(var go in _list)
            {
                go.setLayerRecursively((int)_layer);
            }
        }

        protected override void Update()
        {
            base.Update();

            // The threshold treats tiny power values as off.
            bool show = power > 0.001f;

            quadProxy.renderer.enabled = show;
            particleSceneRoot.SetActive(show);
        }

        bool renderingHalo = false;
        int renderingFrame = 0;

        void renderHalo()
        {
            // Skips re-entry while a render is under way and any further request in the same
            // frame, so repeated quad renders in one frame do not repeat every pass.
            if(renderingHalo == true || renderingFrame >= Time.frameCount)
                return;

            renderingFrame = Time.frameCount;
            renderingHalo = true;

            // 1. camera setup

            renderCamera.transform.localPosition = offset;

            // Example: lossy x scale 2 gives multiplier 0.5, so a particleSceneTargetSize of 512
            // yields a 256-pixel texture, and the particle pass shrinks its view and the particle
            // root by the same factor.
            float multiplier = 1f / this.transform.lossyScale.x;

            int particleCameraSize = (int)((float)particleSceneTargetSize * multiplier);

            // Both temporaries use the final target's format and are released after the combine
            // step.
            var textureA = RenderTexture.GetTemporary(this.silhouetteTargetSize, this.silhouetteTargetSize, 0, this.renderTarget.renderTexture.format);
            var textureB = RenderTexture.GetTemporary(particleCameraSize, particleCameraSize, 0, this.renderTarget.renderTexture.format);

            // 2. silouette pass
            renderCamera.clearFlags = CameraClearFlags.SolidColor;
            renderCamera.backgroundColor = Color.black;
            renderCamera.cullingMask = this.renderPassLayer.bitValue;
            renderCamera.targetTexture = textureA;
            renderCamera.aspect = 1;

            applyRenderingLayer(silhouetteRoot, renderPassLayer);
            applyRenderingLayer(silhouetteExclusionList, restoreSilhouetteLayer);

            // Draws every object in the pass layer with the silhouette shader onto the
            // black-cleared textureA.
            renderCamera.RenderWithShader(silhouette, null);

            applyRenderingLayer(silhouetteRoot, restoreSilhouetteLayer);

            if(silhouetteMaskRoot != null)
            {
                // No clear here, so the mask renders with its own materials on top of the
                // silhouette already in textureA.
                renderCamera.clearFlags = CameraClearFlags.Nothing;

                applyRenderingLayer(silhouetteMaskRoot, renderPassLayer);
                applyRenderingLayer(silhouetteExclusionList, restoreSilhouetteLayer);

                renderCamera.Render();

                applyRenderingLayer(silhouetteMaskRoot, restoreParticleSceneLayer);
            }

            // 4. blur silouette mask
            if(blur == true)
            {
                var blurPasaram = this.blurParam;
                blurPasaram.size += this.blurSizeOffset.Evaluate(Time.time);

                // Blurs in place: textureA is copied into an ARGB32 scratch texture of the same
                // size, then blurred back into textureA.
                var blurTarget = RenderTexture.GetTemporary(this.silhouetteTargetSize, this.silhouetteTargetSize, 0, RenderTextureFormat.ARGB32);

                if(blur == true)
                {
                    Graphics.Blit(textureA, blurTarget);
                    BlurUtility.blur(blurTarget, textureA, blurPasaram);
                }

                RenderTexture.ReleaseTemporary(blurTarget);
            }

            // 3. particle pass
            float oldSize = renderCamera.orthographicSize;
            // The view and the particle root are both scaled by multiplier, and the original size
            // is restored after this pass, so the value from syncCameraAndQuad stays intact.
            renderCamera.orthographicSize = oldSize * multiplier;

            particleSceneRoot.transform.localScale = new Vector3(multiplier, multiplier, 1);

            renderCamera.clearFlags = CameraClearFlags.SolidColor;
            renderCamera.backgroundColor = Color.black;
            renderCamera.cullingMask = this.renderPassLayer.bitValue;
            renderCamera.targetTexture = textureB;
            renderCamera.aspect = 1;

            applyRenderingLayer(particleSceneRoot, renderPassLayer);

            renderCamera.Render();

            applyRenderingLayer(particleSceneRoot, restoreParticleSceneLayer);
            renderCamera.orthographicSize = oldSize;

            // 4. combine them
            switch(this.debugMode)
            {
                case DebugMode.Off :
                {
                    combineMaterial.SetFloat("_Power", this.power);
                    combineMaterial.SetTexture("_CombineTex", textureA);
                    Graphics.Blit(textureB, this.renderTarget.renderTexture, this.combineMaterial);
                } break;
                case DebugMode.ParticleScene :
                {
                    Graphics.Blit(textureB, this.renderTarget.renderTexture);
                } break;
                case DebugMode.Silhouette :
                {
                    Graphics.Blit(textureA, this.renderTarget.renderTexture);
                } break;
            }

            RenderTexture.ReleaseTemporary(textureA);
            RenderTexture.ReleaseTemporary(textureB);

            // The quad reads the result as _MainTex, and the camera offset is then reset so the
            // next render starts from zero.
            propertyBlock.SetTexture("_MainTex", renderTarget.renderTexture);
            quadProxy.renderer.SetPropertyBlock(propertyBlock.block);

            renderCamera.transform.localPosition = Vector2.zero;

            renderingHalo = false;
        }
        
        public enum DebugMode
        {
            Off, ParticleScene, Silhouette
        }
    }
}
