/*
 * Quits the application when Escape is released; Application.Quit has no effect in the editor.
 */
using UnityEngine;

public class Quiter : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
            Application.Quit();
    }
}
