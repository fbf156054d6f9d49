/*
 * Gathers shader properties from a list of modifier components into one MaterialPropertyBlock and
 * pushes it to plain Unity renderers and to season renderers. On enable it looks for a lone sprite
 * renderer, tells a sibling RibbonRenderer to skip color and builds the block. It registers for
 * season changes when any modifier reports being multi-season, and disabling unregisters it. Each
 * season change, editor season change or requestRebuild call rebuilds the block from scratch: the
 * block is cleared and every modifier, in array order, fills it.
 */
using ZaltaTia.Seasons;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.MaterialModifier
{
    using RibbonRenderer = Swing.Geometry.RibbonRenderer;

    /// <summary>
    /// Helper class which push properties to renderers component.
    /// </summary>
    public abstract class MaterialPropertyBlockProvider : BaseMonoBehaviour, ISeasonInstantChangeListener, IEditorSeasonInstantChangeListener
    {
        public Renderer[] renderers;

        [Interface(typeof(Seasons.IRenderer))]
        public BaseMonoBehaviour[] iRenderers;

        [Interface(typeof(IMaterialModifier))]
        public BaseMonoBehaviour[] modifiers;

        private static MaterialPropertyBlock sharedBlock;
        private MaterialPropertyBlock instanceBlock;

        /// <summary>
        /// Creates the block on first use and otherwise clears it, so values from the previous
        /// build or from another provider do not carry over. The ref writes a newly created
        /// instance back into the caller's field.
        /// </summary>
        private MaterialPropertyBlock initBlock(ref MaterialPropertyBlock _block)
        {
            if (_block == null)
            {
                _block = new MaterialPropertyBlock();
            }
            else
            {
                _block.Clear();
            }
            return _block;
        }

        public SpriteRenderer spriteRenderer
        {
            get; set;
        }

        private void initSpriteRenderer()
        {
            // Sprite texture and color are copied only when the provider drives exactly one
            // renderer, that renderer is a SpriteRenderer, and there are no season renderers. In
            // every other case this stays null.
            spriteRenderer = renderers.Length == 1 && iRenderers.Length == 0 ? renderers[0] as SpriteRenderer : null;
        }

        private void buildPropertyBlock()
        {
            // Season renderers are handed the block object through their propertyBlock property,
            // so a provider with any of them uses its own instanceBlock. All other providers share
            // one static block, which is cleared and refilled on every build.
            MaterialPropertyBlock block = iRenderers.Length > 0 ? initBlock(ref instanceBlock) : initBlock(ref sharedBlock);   //  BUG-FIX 15/09/2017: total regression bc the instanceBlock is no more relevant. it needs to be reinit at every call of buildPropertyBlock()

            if (spriteRenderer)
            {
                Sprite sprite = spriteRenderer.sprite;
                if (sprite)
                {
                    block.SetTexture(ShaderID._MainTex, sprite.texture);
                    block.SetColor(ShaderID._Color, spriteRenderer.color);
                }
            }

            // Modifiers run after the sprite values, so a modifier that sets _MainTex or _Color
            // overrides them. Entries that do not implement IMaterialModifier are skipped.
            for (int i = 0, count = modifiers.Length; i < count; i++)
            {
                IMaterialModifier mod = modifiers[i] as IMaterialModifier;
                if (mod != null)
                    mod.fillBlock(block);
            }
            for (int i = 0, count = renderers.Length; i < count; i++)
            {
                Renderer r = renderers[i];
                // Destroyed or unassigned entries fail Unity's boolean check and are skipped.
                if (r)
                    r.SetPropertyBlock(block);
            }
            for (int i = 0, count = iRenderers.Length; i < count; i++)
            {
                Seasons.IRenderer r = iRenderers[i] as Seasons.IRenderer;
                if (r != null)
                    r.propertyBlock = block;
            }
        }

        private bool needsSeasonChange
        {
            get
            {
                // Stops at the first multi-season modifier; with an empty modifiers array the
                // result is false.
                for (int i = 0; i < modifiers.Length; i++)
                {
                    IMaterialModifier mod = modifiers[i] as IMaterialModifier;
                    if (mod != null && mod.isMultiSeason)
                        return true;
                }
                return false;
            }
        }

        protected override void OnEnable()
        {
            base.dummy_OnEnable();

            initSpriteRenderer();

            RibbonRenderer r = GetComponent<RibbonRenderer>();
            if (r)
            {
                r.skipColor = true;
            }

            buildPropertyBlock();

            // Registration happens after the first build and only when some modifier is
            // multi-season. OnDisable unregisters unconditionally.
            if (needsSeasonChange)
            {
                Manager.seasons.register(this);
            }
        }

        protected override void OnDisable()
        {
            base.dummy_OnDisable();

            Manager.seasons.unregister(this);
        }

        void ISeasonInstantChangeListener.onSeasonInstantChange(Season _season)
        {
            buildPropertyBlock();
        }

        void IEditorSeasonInstantChangeListener.onEditorSeasonInstantChange(Season _season)
        {
            buildPropertyBlock();
        }

        public void requestRebuild()
        {
            buildPropertyBlock();
        }
    }
}
