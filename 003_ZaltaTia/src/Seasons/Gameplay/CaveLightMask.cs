/*
 * Each frame, measures how far a reference position lies inside the lighting zones, keeps the
 * strongest result as appearFactor, and writes it into the alpha of a main color material
 * modifier. The reference is the player in play mode and the camera's render position otherwise.
 * Each zone computes its own value, and the mask combines them by maximum, so overlapping zones
 * never add up. Subscribers to onAppearFactorChanged, such as the cave gameplay area, are called
 * when the factor really changes.
 */
using Swing;
using System;
using System.Linq;
using UnityEngine;

namespace ZaltaTia.Seasons.Gameplay
{
    public abstract class CaveLightMask : BaseMonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------
        #region LD
        //--------------------------------------------------------------------------------------------------------------
        [Header("LD")]
        public CaveLightMaskZone[] attenuationZones;
        //--------------------------------------------------------------------------------------------------------------
        #endregion LD
        //--------------------------------------------------------------------------------------------------------------

        //--------------------------------------------------------------------------------------------------------------
        #region internal
        //--------------------------------------------------------------------------------------------------------------
        [Header("internal")]
        [SerializeField]
        MaterialModifier.MaterialPropertyBlockProvider colorProvider;
        [SerializeField]
        MaterialModifier.MainColorMaterialModifier mainColorMaterialModifier;

        //--------------------------------------------------------------------------------------------------------------
        #endregion internal
        //--------------------------------------------------------------------------------------------------------------

        public Action onAppearFactorChanged;
        float m_appearFactor;
        public float appearFactor
        {
            get { return m_appearFactor; }
            set
            {
                // Values that are approximately equal count as no change, so listeners are not
                // called for tiny differences.
                if (!m_appearFactor.approx(value))
                {
                    m_appearFactor = value;
                    if (onAppearFactorChanged != null)
                        onAppearFactorChanged();
                }
            }
        }

        protected override void Update()
        {
            base.dummy_Update();

            // With no zones, both the factor and the color keep their previous values.
            if( attenuationZones.isNullOrEmpty())
                return;

            Vector3 refPosition = Application.isPlaying ? Manager.main.player.transform.position : Manager.camera.renderPosition;
            // Reset before the maximum is taken, so the result is the largest zone value, or 0
            // when no zone contains the position.
            appearFactor = 0;

            for (int i = 0; i < attenuationZones.Length; i++)
            {
                var zone = attenuationZones[i];
                // Unassigned entries in the array are skipped.
                if( zone )
                    appearFactor = Mathf.Max(zone.computeAppearFactor(refPosition), appearFactor);
            }
            

            mainColorMaterialModifier.color = mainColorMaterialModifier.color.a(appearFactor);
            // A rebuild is requested every frame, even when the alpha did not change.
            colorProvider.requestRebuild();
        }
    }
}
