/*
 * Forwards a camera's Unity callbacks to one owned CameraRenderer. Awake binds the renderer to the
 * Camera on the same GameObject, and OnDestroy calls destroy. LateUpdate, OnPreCull and
 * OnPostRender each call render with the matching RenderEvent. OnRenderImage passes the source and
 * destination textures to renderPostprocess. Each override calls its base dummy method before
 * calling the renderer.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class CameraRendererHook : BaseMonoBehaviour
    {
        private readonly CameraRenderer renderer = new CameraRenderer();

        protected override void Awake()
        {
            base.dummy_Awake();
            renderer.init(GetComponent<Camera>());
        }

        protected override void OnDestroy()
        {
            base.dummy_OnDestroy();
            renderer.destroy();
        }

        protected override void LateUpdate()
        {
            base.dummy_LateUpdate();
            renderer.render(RenderEvent.LateUpdate);
        }

        protected override void OnPreCull()
        {
            base.dummy_OnPreCull();
            renderer.render(RenderEvent.OnPreCull);
        }

        protected override void OnPostRender()
        {
            base.dummy_OnPostRender();
            renderer.render(RenderEvent.OnPostRender);
        }

        protected override void OnRenderImage(RenderTexture _source, RenderTexture _destination)
        {
            base.dummy_OnRenderImage(_source, _destination);
            renderer.renderPostprocess(_source, _destination);
        }
    }
}
