/*
 * Scriptable object holding, for each sprite used to build a rig, its spring, summer, autumn and
 * winter replacements. The serialized sprites array is turned into a dictionary keyed by rig
 * sprite on OnEnable, or on init when not yet built, and findSprite looks a rig sprite up there
 * and picks the variant for a season.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaltaTia;
using ZaltaTia.Seasons;
// ReSharper disable InconsistentNaming

namespace Swing.PatchAnimation
{
    public abstract class PuppetSeasonSkins : BaseScriptableObject
    {
        [Serializable]
        public struct SkinSprite
        {
            [Tooltip("The sprite that was used to create the rig and animations.")]
            public Sprite rig;
            public Sprite spring;
            public Sprite summer;
            public Sprite autumn;
            public Sprite winter;
        }

        [Tooltip("The spritesheets that were used to create the rig and animations.")]
        public Rig rig;

        public Texture2D[] spring;
        public Texture2D[] summer;
        public Texture2D[] autumn;
        public Texture2D[] winter;

        [SerializeField]
        SkinSprite[] sprites;

        readonly Dictionary<Sprite, SeasonSprites> spriteDictionary = new Dictionary<Sprite, SeasonSprites>();

        [NonSerialized]
        bool isInit;

        protected override void OnEnable()
        {
            base.OnEnable();

            initDictionary();
        }

        void initDictionary()
        {
            spriteDictionary.Clear();

            foreach (var seasonSprites in sprites)
            {
                // Add throws if two entries share a rig sprite, stopping the rebuild midway with
                // isInit still false.
                spriteDictionary.Add(seasonSprites.rig, new SeasonSprites
                {
                    spring = seasonSprites.spring,
                    summer = seasonSprites.summer,
                    autumn = seasonSprites.autumn,
                    winter = seasonSprites.winter,
                });
            }

            isInit = true;
        }

        public Sprite findSprite(Sprite _rigSprite, Season _season)
        {
            // A rig sprite missing from the table throws KeyNotFoundException.
            return spriteDictionary[_rigSprite][_season];
        }

        public void init()
        {
            if (!isInit)
                initDictionary();
        }

    }
}
