// Stand-in for the Unity engine (not Unity's code): audio (silent; each clip played is written to the log).
using System;

namespace UnityEngine
{
    public enum FFTWindow { BlackmanHarris = 5 }

    public static class AudioListener
    {
        // Silence: every band is zero.
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate { get { return 48000; } }
    }

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            Debug.Log("AudioSource: played " + (oneShot != null ? oneShot.name : "nothing"));
        }
    }
}
