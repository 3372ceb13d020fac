/*
 * Renders the camera image through a material whose shader is chosen by GameSettings.Paper. The
 * material is created in OnEnable, rebuilt on every onChanged and destroyed on disable. Each frame
 * it receives Intensity, Speed and Cycle, each plus its temporary boost, along with Threshold.
 * Each boost method starts a coroutine that fades its boost linearly to zero over decay seconds
 * and replaces any fade of the same kind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraShader : MonoBehaviour
{
    [SerializeField]
    private Shader shader;

    [SerializeField]
    private Shader shaderAlt;

    private Material material;

    //Public Facing
    public float Intensity;
    public float Speed;
    public float Cycle;
    public float Threshold;

    //private state
    private float intensityBoost, intensityBoostDecay;
    private float cycleBoost, cycleBoostDecay;
    private float speedBoost, speedBoostDecay;

    //Coroutines
    private Coroutine
        crDecayIntensityBoost,
        crDecaySpeedBoost,
        crDecayCycleBoost;


    private void OnEnable()
    {
        GameSettings.onChanged += setMaterial;
        setMaterial();
    }

    private void OnDisable()
    {
        GameSettings.onChanged -= setMaterial;
        Destroy(material);
    }

    /// <summary>
    /// The previous material is destroyed before a new one is created, so repeated settings changes
    /// leave only one material alive.
    /// </summary>
    private void setMaterial()
    {
        if (material)
            Destroy(material);
        if (GameSettings.Paper)
        {
            material = new Material(shaderAlt);
        }
        else
        {
            material = new Material(shader);
        }
    }


    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("_Intensity", this.Intensity + intensityBoost);
        material.SetFloat("_Speed", this.Speed + speedBoost);
        material.SetFloat("_Cycle", this.Cycle + cycleBoost);
        material.SetFloat("_Threshold", this.Threshold);

        Graphics.Blit(source, destination, material);
    }

    #region //Public-Access

    /// <summary>
    /// Intensity restarts only for a boost larger than what currently remains. For example, while a
    /// fade sits at 2, a boost of 1 is ignored and a boost of 3 restarts the fade from 3.
    /// </summary>
    public void BoostIntensity(float boost, float decay)
    {
        if (boost > intensityBoost)
        {
            if (crDecayIntensityBoost != null)
            {
                StopCoroutine(crDecayIntensityBoost);
            }
            crDecayIntensityBoost = StartCoroutine(decayIntensityBoost(boost, decay));
        }
    }

    /// <summary>
    /// For example, boost 4 over decay 2 is about 2 after one second and is set to exactly 0 at the
    /// end. A decay of 0 or less clears the boost at once.
    /// </summary>
    private System.Collections.IEnumerator decayIntensityBoost(float boost, float decay)
    {
        for (float t = 0; t < decay; t += Time.deltaTime)
        {
            intensityBoost = Mathf.Lerp(boost, 0, t / decay);
            yield return null;
        }
        intensityBoost = 0;
    }


    /// <summary>
    /// Unlike intensity, any positive boost replaces the running fade, even a smaller one.
    /// </summary>
    public void BoostSpeed(float boost, float decay)
    {
        if (boost > 0)
        {
            if (crDecaySpeedBoost != null)
            {
                StopCoroutine(crDecaySpeedBoost);
            }
            crDecaySpeedBoost = StartCoroutine(decaySpeedBoost(boost, decay));
        }
    }

    private System.Collections.IEnumerator decaySpeedBoost(float boost, float decay)
    {
        for (float t = 0; t < decay; t += Time.deltaTime)
        {
            speedBoost = Mathf.Lerp(boost, 0, t / decay);
            yield return null;
        }
        speedBoost = 0;
    }

    /// <summary>
    /// Any positive boost replaces the running cycle fade, even a smaller one, and values of 0 or
    /// below are ignored.
    /// </summary>
    public void BoostCycle(float boost, float decay)
    {
        if (boost > 0)
        {
            if (crDecayCycleBoost != null)
            {
                StopCoroutine(crDecayCycleBoost);
            }
            crDecayCycleBoost = StartCoroutine(decayCycleBoost(boost, decay));
        }
    }

    private System.Collections.IEnumerator decayCycleBoost(float boost, float decay)
    {
        for (float t = 0; t < decay; t += Time.deltaTime)
        {
            cycleBoost = Mathf.Lerp(boost, 0, t / decay);
            yield return null;
        }
        cycleBoost = 0;
    }

    #endregion
}
