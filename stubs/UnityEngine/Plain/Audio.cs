// Stand-in for the Unity engine's audio (clips, sources, listener, mixers): plain objects that keep their settings and play state; a playing source's time runs with the frames and it stops at its clip's end unless it loops; no sound is played or mixed.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        private static readonly List<AudioSource> playing = new List<AudioSource>();
        private bool paused;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public float time { get; set; }
        public int timeSamples { get; set; }

        /// <summary>True from Play until Stop, Pause or the end of a clip that does not loop; a source without a clip never plays, as in Unity.</summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            paused = false;
            if (isPlaying && !playing.Contains(this)) playing.Add(this);
        }

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            if (paused) isPlaying = true;
            paused = false;
        }

        public void Stop()
        {
            isPlaying = false;
            paused = false;
            time = 0f;
            timeSamples = 0;
        }

        /// <summary>Run by the player loop once a frame: playing sources move on by the frame's time.</summary>
        internal static void Advance(float deltaTime)
        {
            playing.RemoveAll(s => s.destroyed || !(s.isPlaying || s.paused));
            foreach (var s in playing)
            {
                if (!s.isPlaying) continue;
                float length = s.clip != null ? s.clip.length : 0f;
                s.time += deltaTime;
                if (s.time < length) continue;
                if (s.loop && length > 0f) s.time %= length;
                else s.Stop();
            }
        }

        public void GetOutputData(float[] samples, int channel) { System.Array.Clear(samples, 0, samples.Length); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static void GetOutputData(float[] samples, int channel) { System.Array.Clear(samples, 0, samples.Length); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
    }
}
