/*
 * Pushes shader parameters for lighting and inflation to a set of mesh renderers through one
 * property block per renderer. OnEnable applies the values, and applyProperty can be called again
 * after the public fields change. The blocks are created the first time renderers are present and
 * then reused.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SnowtreeLianaProperty : BaseMonoBehaviour
    {
        public MeshRenderer[] meshRendererArray;
        SwingMaterialPropertyBlock[] propertyBlocks;
        public Geometry.Ribbon ribbon;

        public float lightFactor = 1;
        public float inflateFactor = 0;

        public float distanceMinLight;
        public float distanceMaxLight;
        public float distanceMinInflate;
        public float distanceMaxInflate;

        #region set property
        protected override void OnEnable()
        {
            base.OnEnable();
            applyProperty();
        }

        bool checkPropertyBlock()
        {
            // Blocks once built are reused; with no renderers there is nothing to apply and the
            // caller stops.
            if ( !propertyBlocks.isNullOrEmpty() ) return true;
            if ( meshRendererArray.isNullOrEmpty() ) return false;

            // One block per renderer, indexed the same as meshRendererArray, which applyProperty
            // relies on.
            this.propertyBlocks = new SwingMaterialPropertyBlock[meshRendererArray.Length];
            for ( int i = 0; i < meshRendererArray.Length; i++ )
            {
                this.propertyBlocks[i] = new SwingMaterialPropertyBlock( meshRendererArray[i] );
            }
            return true;
        }

        public void applyProperty()
        {
            if ( !checkPropertyBlock() ) return;

            for ( int i = 0; i < meshRendererArray.Length; i++ )
            {
                var pb = propertyBlocks[i];
                pb.SetFloat( ShaderID._LightFactor, lightFactor );
                pb.SetFloat( ShaderID._InflateFactor, inflateFactor );
                pb.SetFloat( ShaderID._DistanceMinInflate, distanceMinInflate );
                pb.SetFloat( ShaderID._DistanceMaxInflate, distanceMaxInflate );
                pb.SetFloat( ShaderID._DistanceMinLight, distanceMinLight );
                pb.SetFloat( ShaderID._DistanceMaxLight, distanceMaxLight );

                var mr = meshRendererArray[i];
                // Each renderer gets its own block, so these values override the shared material
                // only on that renderer.
                mr.SetPropertyBlock( pb.block );
            }
        }
        #endregion
    }
}
