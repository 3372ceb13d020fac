/*
 * Makes a LineRenderer's width swing around its starting width while GameSettings.Jitter is on,
 * and reads the amplitude and frequency from GameSettings on every physics tick so changes take
 * effect at once.
 */
using UnityEngine;

public class Jitter : MonoBehaviour
{
	private float widthMultiplier;
	private LineRenderer border;
	private Coroutine crJitter;

	float rnd;

	private void Awake()
	{
		border = GetComponent<LineRenderer>();
		widthMultiplier = border.widthMultiplier;
		// A random phase offset between 0 and 1, so separate instances do not pulse in step.
		rnd = UnityEngine.Random.value;
	}

	private void OnEnable()
	{
		GameSettings.onChanged += GameSettings_onChanged;
		if (crJitter == null && GameSettings.Jitter)
		{
			crJitter = StartCoroutine(doJitter());
		}
	}

	private void OnDisable()
	{
		GameSettings.onChanged -= GameSettings_onChanged;
		if (crJitter != null)
		{
			StopCoroutine(crJitter);
			crJitter = null;
		}
	}

	private void GameSettings_onChanged()
	{
		if (crJitter == null && GameSettings.Jitter)
		{
			crJitter = StartCoroutine(doJitter());
		}
	}

	private System.Collections.IEnumerator doJitter()
	{
		while (GameSettings.Jitter)
		{
			border.widthMultiplier = widthMultiplier + GameSettings.JitterAmp * Mathf.Cos((Time.timeSinceLevelLoad + rnd) * GameSettings.JitterFreq);

			yield return new WaitForFixedUpdate();
		}
		// Cleared when Jitter turns off so that onChanged can start a new loop later.
		crJitter = null;
	}
}
