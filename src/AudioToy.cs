/*
 * Drives a CameraShader from the audio spectrum every frame. The average level of the 500 to 1200
 * Hz band can lift Intensity, which otherwise falls by Decay per second; the 0 to 200 Hz band sets
 * Cycle directly. Start allocates the spectrum buffer and sets fMax to half the output sample
 * rate, so it has to run before BandVol is used.
 */
using UnityEngine;

public class AudioToy : MonoBehaviour
{
    public CameraShader camShader;
    public int Intensity = 10000;
    public int Cycle = 5000;
    public int Decay = 25;

    private int nSamples = 256;
    private int fMax;

    private float[] freqData;
    /// <summary>
    /// Frequencies map to spectrum bins as f * nSamples / fMax. For example, at a 48000 Hz output
    /// rate fMax is 24000, 500 Hz maps to bin 5 and 1200 Hz to bin 12, so the result is the mean of
    /// 8 bins. The lower bound is clamped up to 20 Hz.
    /// </summary>
    private float BandVol(float fLow, float fHigh)
    {
        fLow = Mathf.Clamp(fLow, 20, fMax);
        fHigh = Mathf.Clamp(fHigh, fLow, fMax);
        AudioListener.GetSpectrumData(freqData, 0, FFTWindow.BlackmanHarris);
        int n1 = Mathf.FloorToInt(fLow * nSamples / fMax);
        int n2 = Mathf.FloorToInt(fHigh * nSamples / fMax);
        float sum = 0;
        for (int i = n1; i <= n2; i++)
        {
            sum += freqData[i];
        }
        return sum / (n2 - n1 + 1);
    }

    private void Start()
    {
        freqData = new float[nSamples];
        fMax = AudioSettings.outputSampleRate / 2;
    }


    private void Update()
    {
        //intensity
        float intensity = 1 + BandVol(500, 1200) * Intensity;
        // A louder reading raises Intensity at once; otherwise it falls linearly, giving a fast
        // attack and slow release above the baseline of 1.
        if (camShader.Intensity < intensity)
        {
            camShader.Intensity = intensity;
        }
        else
        {
            camShader.Intensity -= Time.deltaTime * Decay;
        }

        //cycle
        camShader.Cycle = BandVol(0, 200) * Cycle;
    }
}
