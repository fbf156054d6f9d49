/*
 * Hands out pooled z-prepass materials for one render pass. zPrepassBegin captures the two prepass
 * shaders and registers the helper on the render context. getMaterial copies a source material's
 * properties onto a pooled or new material carrying the chosen shader. zPrepassEnd unregisters the
 * helper and returns every handed-out material to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Class which handle Z rendering operation.
    /// </summary>
    public class ZPrepassHelper
    {
        private readonly Stack<Material> materialPool = new Stack<Material>();
        private readonly List<Material> materialsToRelease = new List<Material>();

        private Shader zPrepassShader;
        private Shader zPrepassOffsetShader;

        public bool useDepthOffset
        {
            get; set;
        }

        public Material getMaterial(Material _fromMaterial)
        {
            // The shader comes from the last zPrepassBegin. Materials from here must not be kept
            // past zPrepassEnd, which puts them back in the pool for reuse.
            Material mat = materialPool.Count > 0 ? materialPool.Pop() : new Material(_fromMaterial);
            mat.CopyPropertiesFromMaterial(_fromMaterial);
            mat.shader = useDepthOffset ? zPrepassOffsetShader : zPrepassShader;
            materialsToRelease.Add(mat);
            return mat;
        }

        public void zPrepassBegin(RenderContext _renderContext)
        {
            RenderManagerData data = Manager.data.render;

            zPrepassShader = data.zPrepassShader;
            zPrepassOffsetShader = data.zPrepassOffsetShader;

            _renderContext.zPrepass = this;
        }

        public void zPrepassEnd(RenderContext _renderContext)
        {
            _renderContext.zPrepass = null;

            foreach (Material mat in materialsToRelease)
            {
                materialPool.Push(mat);
            }
            materialsToRelease.Clear();
        }
    }
}
