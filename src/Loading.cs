/*
 * Runs once at startup: hides the mouse cursor, sets GameSettings.Demo to the opposite of cracked,
 * waits delay seconds and, when keyPress is set, for any key press, then loads the MainMenu scene
 * asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loading : MonoBehaviour
{
    [SerializeField] private float delay;
    [SerializeField] private bool cracked;
    [SerializeField] private bool keyPress;

    private IEnumerator Start()
    {
        yield return null;
        Cursor.visible = false;
        GameSettings.Demo = !cracked;
        yield return new WaitForSeconds(delay);
        if (keyPress)
            while (!Input.anyKeyDown)
                yield return null;
        var asyncLoad = SceneManager.LoadSceneAsync("MainMenu");
        while (!asyncLoad.isDone)
            yield return null;
    }
}
