/*
 * Applies a full-screen distortion shader to the camera image using the amplitude, frequency and
 * variance set here. Awake builds a material from the shader, and OnRenderImage pushes the current
 * values to it every frame before blitting. With doFade on, Start begins at 10000 times the set
 * amplitude and brings it back to the set value over about half a second.
 */
using System.Collections;
using UnityEngine;

public class ScreenDistortionEffect : MonoBehaviour
{

    [SerializeField] private Shader shader;
    [SerializeField] private float amplitude;
    [SerializeField] private float frequency;
    [SerializeField] private float variance;
    
    private Material material;

    private float startAmp;
    private float targetAmp;
    [SerializeField] private bool doFade;

    private void Awake()
    {
        // The material is created here and destroyed in OnDestroy.
        material = new Material(shader);
        material.SetFloat("_Amplitude", amplitude);
        material.SetFloat("_Frequency", frequency);
        material.SetFloat("_Variance", variance);
    }

    IEnumerator Start()
    {
        if(doFade)
        {
            targetAmp = amplitude;
            // For example, an amplitude of 0.01 starts at 100 and is about 50 halfway through the
            // fade.
            startAmp = amplitude * 10000;
            amplitude = startAmp;
            float t = 0;
            while(t < 1)
            {
                // Adding twice deltaTime each frame makes t reach 1 after about 0.5 seconds.
                t += Time.deltaTime * 2f;
                this.amplitude = Mathf.Lerp(startAmp, targetAmp, t);
                yield return null;
            }
        }
    }

    private void OnDestroy()
    {
        Destroy(material);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // The values are set on every frame because amplitude changes during the fade.
        material.SetFloat("_Amplitude", amplitude);
        material.SetFloat("_Frequency", frequency);
        material.SetFloat("_Variance", variance);
        Graphics.Blit(source, destination, material);
    }
}
