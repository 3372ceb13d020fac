/*
 * Handles global in-scene keys. Holding Space slowly cycles both player hues. Escape toggles a
 * pause by switching Time.timeScale between 0 and 1, showing the message while paused. X while
 * paused resumes time and loads MainMenu. Any OnChange raised with reload true reloads the active
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Settings : MonoBehaviour
{
    public delegate void ChangeHandler(bool reload);

    public static event ChangeHandler OnChange;


    [SerializeField] private HelpText message;

    private void OnEnable()
    {
        OnChange += Settings_OnChange;
    }

    private void Start()
    {
        print(message);
        message.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        OnChange -= Settings_OnChange;
        message.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.Space))
            PlayerColor.CycleColor(Time.deltaTime * 0.1f);
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Time.timeScale = Time.timeScale == 0 ? 1 : 0;
            message.gameObject.SetActive(Time.timeScale == 0);
        }

        if (Input.GetKeyUp(KeyCode.X) && Time.timeScale == 0)
        {
            // timeScale is global, so it is restored before loading; otherwise the next scene
            // would start frozen.
            Time.timeScale = 1;
            SceneManager.LoadScene("MainMenu");
        }
    }

    private void Settings_OnChange(bool reload)
    {
        if (reload) SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
