// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): clips keep their samples, and a
// source records what it played instead of sending it to a sound card.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        private float[] data = Array.Empty<float>();

        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels]
            };

        public bool SetData(float[] data, int offsetSamples)
        {
            data.CopyTo(this.data, offsetSamples * channels);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float volume = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        /// <summary>Every clip PlayOneShot was given, oldest first, for a host or a test to read.</summary>
        public readonly List<AudioClip> playedClips = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => playedClips.Add(clip);
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object { }
}
