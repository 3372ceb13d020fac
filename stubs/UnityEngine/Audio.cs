// Stand-in for the Unity engine (not Unity's code): audio (silent; each clip played is written to the log).
using System;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public static class AudioListener
    {
        public static float volume = 1f;
        // Silence: every band is zero.
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate { get { return 48000; } }
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;

        public void Play() { Played(clip); }
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) { Played(oneShot); }
        public void Stop() { }
        public bool isPlaying { get { return false; } }

        private static void Played(AudioClip c) { Debug.Log("AudioSource: played " + (c != null ? c.name : "nothing")); }
    }
}
