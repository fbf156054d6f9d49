/*
 * Sub-asset holding a list of source textures and one atlas texture; it has no logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class AtlasRegularGrid : BaseSubAsset
    {
        public List<Texture2D> textureList;
        public Texture2D atlas;
    }
}
