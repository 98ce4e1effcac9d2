/*
 * Part of the stand-in for the Unity engine: AudioClip keeps the samples it is given and
 * AudioSource keeps its settings and whether it plays; AudioListener is a plain Behaviour. No
 * audio device is opened; nothing sounds.
 */
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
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
        float sourceVolume = 1f, sourcePitch = 1f, blend;
        bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get { return sourceVolume; } set { sourceVolume = Mathf.Clamp01(value); } }
        public float pitch { get { return sourcePitch; } set { sourcePitch = Mathf.Clamp(value, -3f, 3f); } }
        public float spatialBlend { get { return blend; } set { blend = Mathf.Clamp01(value); } }
        /// <summary>Set by Play until Stop; a clip that is not looped is not timed out.</summary>
        public bool isPlaying { get { return playing && isActiveAndEnabled; } }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = clip != null;
        }

        public void Stop() { playing = false; }

        /// <summary>A one-shot plays over the source's clip and leaves its state as it is.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
