/*
 * Pushes up to three background textures and their scale-and-offset vectors to every MeshRenderer
 * under this GameObject through one shared property block. OnEnable collects the renderers,
 * inactive ones included, and builds the block from the first of them. Update, which also runs in
 * edit mode, refills the block and reapplies it to all renderers each frame.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    [ExecuteInEditMode]
    public abstract class CarpetBackgroundProperty : BaseMonoBehaviour
    {
        public Texture bg0;
        public Texture bg1;
        public Texture bg2;
        public Vector4 bg0scaleOffset = new Vector4(1,1, 0,0);
        public Vector4 bg1scaleOffset = new Vector4(1,1, 0,0);
        public Vector4 bg2scaleOffset = new Vector4(1,1, 0,0);
        
        private MeshRenderer[] meshRendererArray;
        private SwingMaterialPropertyBlock propertyBlock;

        protected override void OnEnable()
        {
            base.dummy_OnEnable();

            meshRendererArray = gameObject.GetComponentsInChildren<MeshRenderer>(true);
            // At least one MeshRenderer must be found under this object, otherwise indexing
            // element 0 throws.
            propertyBlock = new SwingMaterialPropertyBlock(meshRendererArray[0]);
        }

        protected override void Update()
        {
            base.dummy_Update();
            
            // An unassigned texture is skipped rather than written, while its scale-offset vector
            // is written every frame.
            if (bg0)
                propertyBlock.SetTexture("_Bg0Tex", bg0);
            propertyBlock.SetVector("_ScaleAndOffset0", bg0scaleOffset);

            if (bg1)
                propertyBlock.SetTexture("_Bg1Tex", bg1);
            propertyBlock.SetVector("_ScaleAndOffset1", bg1scaleOffset);

            if (bg2)
                propertyBlock.SetTexture("_Bg2Tex", bg2);
            propertyBlock.SetVector("_ScaleAndOffset2", bg2scaleOffset);

            for (int i = 0; i < meshRendererArray.Length; i++)
            {
                MeshRenderer mr = meshRendererArray[i];
                mr.SetPropertyBlock(propertyBlock.block);
            }
        }
    }
}
