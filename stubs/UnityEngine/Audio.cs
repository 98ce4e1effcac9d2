/*
 * Part of the stand-in for the Unity engine: AudioClip keeps the samples it is given; AudioSource
 * takes its settings and AudioListener is a plain Behaviour. No audio device is opened; nothing
 * sounds.
 */
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        int channels;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            return new AudioClip { name = name, channels = channels, data = new float[lengthSamples * channels] };
        }

        /// <summary>Writes interleaved samples from offsetSamples on, wrapping to the start of the clip.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            var count = Math.Min(data.Length, this.data.Length);
            for (var i = 0; i < count; i++) this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            return true;
        }

        internal override Object Copy()
        {
            var copy = (AudioClip)base.Copy();
            copy.data = (float[])data.Clone();
            return copy;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { set { } }
        public bool loop { set { } }
        public float volume { set { } }
        public float pitch { set { } }
        public float spatialBlend { set { } }

        public void Play()
        {
            if (!isActiveAndEnabled) Debug.LogWarning("Can not play a disabled audio source");
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
