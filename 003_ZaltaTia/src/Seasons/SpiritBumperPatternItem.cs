/*
 * Spawn marker whose scale is fixed at minScale or, when useMaxScale is set, drawn between
 * minScale and maxScale.
 */
using System;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public abstract class SpiritBumperPatternItem : BaseMonoBehaviour
    {
        [SerializeField]
        bool useMaxScale = false;
        [SerializeField]
        float minScale = 1;
        [DependsOn( "useMaxScale" )]
        [SerializeField]
        public float maxScale = 1;

        public Vector3 localScale
        {
            get
            {
                // Random on each read: min 1, max 2 and a draw of 0.5 give 1.5, with z kept at 1.
                var factor = this.useMaxScale ? Mathf.Lerp( this.minScale, this.maxScale, UnityEngine.Random.value ) : this.minScale;
                return new Vector3( factor, factor, 1 );
            }
        }
    }
}
