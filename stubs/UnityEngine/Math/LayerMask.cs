// Stand-in for the Unity engine's LayerMask: a bit mask of layers; no layer names are known.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
    }
}
