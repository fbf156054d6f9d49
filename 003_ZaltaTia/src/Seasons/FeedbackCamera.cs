/*
 * A data asset describing a camera shake. It holds random or Perlin noise with each kind's own
 * parameters, a duration, a per-axis amplitude, optional looping until stopped, and an optional
 * power curve.
 */
using System;
using Swing;
using ZaltaTia;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZaltaTia.Seasons
{
    public abstract class FeedbackCamera : BaseScriptableObject
    {
        public ShakeType shakeType;
        public RandomParam randomParam;
        public PerlinParam perlinParam;
        [FormerlySerializedAs("shakeTime")]
        public float duration;
        [FormerlySerializedAs("shakeAmplitude")]
        public Vector3 amplitude;
        [TooltipAttribute("if set to true, the camerashake will loop and wait for a stop")]
        public bool loop = false;
        public bool usePower;
        [DependsOn("usePower")]
        public AnimationCurve power;

        public enum ShakeType
        {
            Random,
            Perlin
        }
        [Serializable]
        public class RandomParam
        {
            public float frequency = 30;
        }
        [Serializable]
        public class PerlinParam
        {
            public Vector3 speed = Vector3.one;
            public Vector3 offset = new Vector3(100, -100, 0);
        }
    }
}
